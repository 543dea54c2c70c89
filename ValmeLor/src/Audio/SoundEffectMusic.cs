/*
 * Wraps one sound effect, loaded through the shared content manager, as an AudioFile. The
 * constructor creates a single instance, and every play, stop and state query goes through it. The
 * inherited Volume is applied to that instance before each play and again whenever it changes.
 */
using System;
using System.Windows;

using Microsoft.Devices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using ValmeLor.Assets;


namespace ValmeLor.Audio
{
	public delegate void AudioFunction(); //audio callback function
	
	class SoundEffectMusic : AudioFile
	{
		private readonly SoundEffect m_SoundEffect;
		private readonly SoundEffectInstance m_SoundEffectInstance;

		public SoundEffectMusic(string file)
		{
			m_SoundEffect = AssetManager.ContentManager.Load<SoundEffect>(file);
			m_SoundEffectInstance = m_SoundEffect.CreateInstance();
			Name = file;
		}

		public override void Play()
		{
			m_SoundEffectInstance.Volume = Volume;
			m_SoundEffectInstance.Play();
		}

		public override Boolean IsPlaying()
		{
			if(m_SoundEffectInstance.State == SoundState.Playing)
				return true;
			else
				return false;
		}

		public override void Stop()
		{
			// Stop is issued only from the Playing state, so a paused instance stays paused.
			if(m_SoundEffectInstance.State == SoundState.Playing)
				m_SoundEffectInstance.Stop();
		}

		/// <summary>
		/// Call no other member after this, because each of them uses the instance that is disposed
		/// here.
		/// </summary>
		public override void Destroy()
		{
			m_SoundEffectInstance.Dispose();
		}

		protected override void OnVolumeChange()
		{
			m_SoundEffectInstance.Volume = Volume;
		}
	}
}
