/*
 * Base for playable audio items: subclasses implement playback, and ChangeVolume stores the new
 * level in Volume before calling OnVolumeChange so a subclass can apply it.
 */
namespace ValmeLor.Audio {
	abstract class AudioFile 
    {
		protected bool Repeating;
		protected float Volume = 1f;

		public string Name { get; set; }

		public abstract void Play();
		public abstract void Stop();
		public abstract bool IsPlaying();
		public abstract void Destroy();

		public void SetRepeating( bool flag ) 
        {
			Repeating = flag;
		}

		public void ChangeVolume( float newVolume ) 
        {
			Volume = newVolume;
            OnVolumeChange();
		}

		protected abstract void OnVolumeChange();
	}
}
