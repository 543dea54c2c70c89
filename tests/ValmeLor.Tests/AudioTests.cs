/*
 * Checks, against the shared engine, that the audio manager keeps the music volume in storage as a
 * whole percentage and reads it back at that precision, that muting stops a playing song and keeps
 * later plays silent until unmuted, and that a music file plays and stops through the XNA media
 * player and has a null name when its song is not found.
 */
using System.Collections.Generic;
using System.Reflection;
using ValmeLor.Audio;
using ValmeLor.Storage;
using Xunit;

namespace ValmeLor.Tests
{
    [Collection("Engine")]
    public class AudioTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit start the shared engine first; the instance itself is not
        /// used here.
        /// </summary>
        public AudioTests(EngineFixture engine)
        {
        }

        static AudioFile Song(string name)
        {
            // Reads the manager's private song list by reflection; Find gives null when no loaded
            // song has that name.
            var songs = (List<AudioFile>)typeof(AudioManager).GetField("m_SongList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(AudioManager.Manager);
            return songs.Find(s => s.Name == name);
        }

        [Fact]
        public void VolumesAreStoredAsPercentagesAndMutingStopsAndBlocksSongs()
        {
            // 0.756 is stored as 75, so the fraction times 100 is cut to a whole number, and
            // reading it back gives 0.75.
            AudioManager.Manager.SetMusicVolume(0.756f);
            AudioManager.Manager.SetEffectVolume(0.3f);
            Assert.Equal(75, StorageManager.GetData("musicVolume"));
            Assert.Equal(0.75f, AudioManager.Manager.GetMusicVolume());
            Assert.Equal(0.3f, AudioManager.Manager.GetEffectVolume());

            AudioManager.Manager.LoadSong("bgm/bgmusic1");
            AudioFile song = Song("bgm/bgmusic1");
            AudioManager.Manager.PlaySong("bgm/bgmusic1");
            Assert.True(song.IsPlaying());

            AudioManager.Manager.MuteSongs(true);
            Assert.False(song.IsPlaying());
            AudioManager.Manager.PlaySong("bgm/bgmusic1");
            Assert.False(song.IsPlaying());

            AudioManager.Manager.MuteSongs(false);
            AudioManager.Manager.PlaySong("bgm/bgmusic1");
            Assert.True(song.IsPlaying());
            song.Stop();
        }

        [Fact]
        public void AMusicFilePlaysItsSongThroughTheMediaPlayer()
        {
            var music = new MusicFile("testSong");
            Assert.Equal("testSong", music.Name);
            music.Play();
            Assert.True(music.IsPlaying());
            music.Stop();
            Assert.Equal(Microsoft.Xna.Framework.Media.MediaState.Stopped, Microsoft.Xna.Framework.Media.MediaPlayer.State);

            var missing = new MusicFile("noSuchSong");
            Assert.Null(missing.Name);
        }
    }
}
