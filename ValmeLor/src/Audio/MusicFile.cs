/*
 * Wraps one content-loaded Song for the shared XNA MediaPlayer. If loading fails, the exception
 * goes to Monitor.HandleException and both the song and Name stay null. Play always turns on
 * player repeat and does not read the Repeating flag. Stop halts whatever the player is playing,
 * and volume changes do nothing here.
 */
using System;
using Microsoft.Xna.Framework.Media;
using ValmeLor.Assets;
using ValmeLor.Utility;

namespace ValmeLor.Audio 
{
	class MusicFile : AudioFile 
    {
		readonly Song m_Song;

        public MusicFile( string file )
        {
            try
            {
                m_Song = AssetManager.ContentManager.Load<Song>(file);
                Name = file;
            }
            catch ( Exception ex )
            {
                Monitor.HandleException( ex, "Playing music file" );
            }
        }

		public override void Play() 
        {
			MediaPlayer.Play( m_Song );
            MediaPlayer.IsRepeating = true;
		}

		public override bool IsPlaying() 
        {

            if( MediaPlayer.Queue.ActiveSong == m_Song )
            {
                return true;
            }

            return false;
		}

		public override  void Stop() 
        {
			MediaPlayer.Stop();
		}

        public override void Destroy()
        {
        }


        protected override void OnVolumeChange()
        {
        }
	}
}
