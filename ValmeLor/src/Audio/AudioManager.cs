/*
 * Keeps one global audio manager that owns loaded songs and sound effects, saves music and effect
 * volume through StorageManager as whole percentages, and tracks whether the game has control of
 * the media player. Initialize creates the instance. StorageManager.LoadDataFromStorage must
 * already have run, because the constructor reads and writes stored volumes. Update, called each
 * frame, and the MediaStateChanged event both feed ChangedControlState, which stops every song on
 * loss of control and runs the callback set by SetControlFunction on gain. PlaySong and
 * PlaySoundEffect look entries up by Name and apply the current volume before playing.
 */
using System;
using System.Collections.Generic;
using ValmeLor.Storage;

namespace ValmeLor.Audio 
{
	public class AudioManager 
    {
		private float m_EffectVolume = 1f;
        private float m_MusicVolume = 1f;
		/// <summary>
		/// Last known control state; PlaySong refuses to start anything while it is false.
		/// </summary>
		bool m_GameControl;
        AudioFunction m_OnControlGivenFunction;

		bool m_SongsMuted;
		bool m_SoundsMuted;

        public static AudioManager Manager;
        private static bool sm_HasInitialized;
        private readonly List<AudioFile> m_SongList = new List<AudioFile>();
        private readonly List<AudioFile> m_SoundEffectList = new List<AudioFile>();

		public AudioManager() 
        {
			m_GameControl = Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl;

			Microsoft.Xna.Framework.Media.MediaPlayer.MediaStateChanged += MediaStateChanged;

            // Reads the stored volume, creating a 100 entry if absent, and writes it straight
            // back; the lists are still empty here, so only the fields and the store change.
            SetMusicVolume( GetMusicVolume() );
            SetEffectVolume( GetEffectVolume() );
		}

		public static void Initialize() 
        {
			// A second call without Shutdown in between throws instead of replacing Manager.
			if( !sm_HasInitialized ) 
            {
				Manager = new AudioManager();
				sm_HasInitialized = true;
			} else {
				throw new Exception( "Audio Manager has already been initialized - shutdown the manager first " );
			}
		}

		public static void Shutdown() 
        {
			Manager.Destroy();
			Manager = null;
			sm_HasInitialized = false;
		}

		public void SetMusicVolume( float vol ) 
        {
            m_MusicVolume = vol;

            // Stored as a truncated percentage: 0.75 becomes 75, and 0.999 becomes 99.
            StorageManager.StoreData( "musicVolume", (int)( vol * 100 ) );

            foreach( AudioFile mFile in m_SongList )
            {
                mFile.ChangeVolume( vol );
            }
		}

		public void SetEffectVolume( float vol ) 
        {
            m_EffectVolume = vol;

            StorageManager.StoreData( "effectVolume", (int)( vol * 100 ) );

            foreach( AudioFile mFile in m_SoundEffectList )
            {
                mFile.ChangeVolume( vol );
            }
        }

		public float GetEffectVolume() 
        {
            int v = StorageManager.GetData( "effectVolume" );

            // -12345 is what StorageManager.GetData returns for a missing key, so a first run
            // stores 100 and reports full volume; otherwise a stored 75 reads back as 0.75.
            if( v != -12345 ) 
            {
                return v / 100.0f;
            } else {
                StorageManager.StoreData( "effectVolume", 100 );
                return 1;
            }
		}

		public float GetMusicVolume() 
        {
            int v = StorageManager.GetData("musicVolume");

            if( v != -12345 ) 
            {
                return v / 100.0f;
            } else {
                StorageManager.StoreData( "musicVolume", 100 );
                return 1;
            }
		}

		/// <summary>
		/// Same check as MediaStateChanged, but nothing subscribes it.
		/// </summary>
		void ActiveSongChanged( object sender, EventArgs e ) 
        {
			if( m_GameControl != Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl ) 
            {
				ChangedControlState( Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl );
			}
		}

		void MediaStateChanged( object sender, EventArgs e ) 
        {
			if( m_GameControl != Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl ) 
            {
				ChangedControlState( Microsoft.Xna.Framework.Media.MediaPlayer.GameHasControl );
			}
		}

		void Destroy() 
        {
			Microsoft.Xna.Framework.Media.MediaPlayer.MediaStateChanged -= MediaStateChanged;

			foreach( AudioFile mSoundEffect in m_SoundEffectList ) 
            {
				mSoundEffect.Destroy();
			}


			foreach( AudioFile mSong in m_SongList ) 
            {
				mSong.Destroy();
			}
		}

		public void Update( float dTime ) 
        {
			// When the player is idle and the game has control, control is reasserted and the
			// callback runs. Any other frame, including one where media is playing, calls
			// ChangedControlState(false), which clears m_GameControl and stops every song.
			if( Microsoft.Xna.Framework.Media.MediaPlayer.State != Microsoft.Xna.Framework.Media.MediaState.Playing && m_GameControl ) 
            {
				ChangedControlState( true );
                if (m_OnControlGivenFunction != null)
                {
                    m_OnControlGivenFunction.Invoke();
                }
                return;
            }

            ChangedControlState(false);
        }

		public void LoadSoundEffect( string file ) 
        {
			m_SoundEffectList.Add( new SoundEffectFile( file ) );
		}

		public void LoadSong( string file ) 
        {
			m_SongList.Add( new SoundEffectMusic( file ) );
		}

		public void ChangedControlState( bool hasControl ) 
        {
			m_GameControl = hasControl;

			if( m_GameControl ) 
            {
                if( m_OnControlGivenFunction != null )
                {
                    m_OnControlGivenFunction.Invoke();
				}
			} else {
				foreach( AudioFile mSong in m_SongList ) 
                {
					mSong.Stop();
				}
			}
		}

        public void SetControlFunction( AudioFunction function )
        {
            m_OnControlGivenFunction = function;
        }

		public void PlaySoundEffect( string sfx ) 
        {
			if( m_SoundsMuted ) return;

			// Every entry whose Name matches is played, so a file loaded twice plays twice.
			foreach( AudioFile mSfx in m_SoundEffectList ) 
            {
				if( sfx == mSfx.Name ) 
                {
					mSfx.ChangeVolume( m_EffectVolume );
					mSfx.Play();
				}
			}
		}


		public void PlaySong( string song ) 
        {
			if( m_SongsMuted || !m_GameControl ) return;

			foreach( AudioFile mMusic in m_SongList ) 
            {
				if( song == mMusic.Name ) 
                {
					// Returning here keeps a song that is already the active one from restarting.
					if( mMusic.IsPlaying() ) return;

					mMusic.ChangeVolume( m_MusicVolume );
					mMusic.Play();
					break;
				}
			}
		}
	
		public void MuteSounds( bool flag ) 
        {
			m_SoundsMuted = flag;

			if( flag ) 
            {
				foreach( AudioFile mSound in m_SoundEffectList ) 
                {
					mSound.Stop();
				}
			}
		}

		public void MuteSongs( bool flag ) 
        {
			m_SongsMuted = flag;
			if( flag ) 
            {
				foreach( AudioFile mMusic in m_SongList ) 
                {
					mMusic.Stop();
				}
			} else if( m_OnControlGivenFunction != null ) {
				m_OnControlGivenFunction.Invoke();
			}
		}
	}
}
