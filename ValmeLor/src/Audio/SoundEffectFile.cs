using Microsoft.Xna.Framework.Audio;
using ValmeLor.Assets;

namespace ValmeLor.Audio
{
	/// <summary>
	/// A sound effect: each play starts a new voice, so plays may overlap.
	/// </summary>
	internal class SoundEffectFile : AudioFile
	{
		private readonly SoundEffect m_SoundEffect;

		public SoundEffectFile( string file )
		{
			m_SoundEffect = AssetManager.ContentManager.Load<SoundEffect>( file );
			Name = file;
		}

		public override void Play()
		{
			m_SoundEffect.Play( Volume, 0f, 0f );
		}

		// Plays are fire-and-forget, so none is tracked or stopped.
		public override void Stop()
		{
		}

		public override bool IsPlaying()
		{
			return false;
		}

		public override void Destroy()
		{
		}

		protected override void OnVolumeChange()
		{
		}
	}
}
