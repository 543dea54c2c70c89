/*
 * A settings screen with a background sprite, three sliders (control sensitivity, music volume,
 * effect volume), an invisible back button and two text buttons that pick the control mode. The
 * one sensitivity slider stands for two stored values, "accSense" and "sliderSense". The flag
 * m_UsingAccelerometer, set by the two mode handlers, decides which key a slide writes to. Each
 * mode handler also reloads the knob from its own key. Volumes go straight to AudioManager. Stored
 * values are written out to storage when the screen is unregistered.
 */
using System.Collections.Generic;
using ValmeLor;
using ValmeLor.Gfx;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx.Menu;
using Microsoft.Xna.Framework;
using ValmeLor.Storage;
using ValmeLor.Audio;

namespace TopTruck.Screens
{
    class ScreenSettings : Screen
    {
        SpriteButton btn_AccText, btn_SliderText;
        /// <summary>
        /// Set only by OnAccelerometerSelected and OnSliderSelected. OnSensitivitySlide reads it to
        /// choose a storage key.
        /// </summary>
        bool m_UsingAccelerometer = true;
        Slider slide_sensitivity, slide_musicVolume, slide_effectVolume;

        public ScreenSettings()
        {
            Sprite s = GraphicsManager.Manager.CreateSprite("back_settings_hd");
            s.m_Scale = 0.75f;
            s.m_Position = new Vector2(400, 240);
            s.m_SpriteEffect = SpriteEffects.None;
            s.m_LayerDepth = 0;
            m_Nodes.Add(s);

            slide_sensitivity = new Slider(GraphicsManager.Manager.CreateSprite( "joystick2_standalone" ), GraphicsManager.Manager.CreateSprite( "volumeBarMiddle" ), GraphicsManager.Manager.CreateSprite( "volumeBarLeft" ), GraphicsManager.Manager.CreateSprite( "volumeBarRight" ) , 405, 260, 200, 20, 65, 0.8f, OnSensitivitySlide );
            slide_sensitivity.YOffset = -3;
            // This starting position is replaced at the end of the constructor, when a mode
            // handler loads the stored sensitivity.
            slide_sensitivity.SetKnobPosition( 0.5f );
            m_Menu.AddSlider(slide_sensitivity);


            slide_musicVolume = new Slider(GraphicsManager.Manager.CreateSprite("joystick2_standalone"), GraphicsManager.Manager.CreateSprite("volumeBarMiddle"), GraphicsManager.Manager.CreateSprite("volumeBarLeft"), GraphicsManager.Manager.CreateSprite("volumeBarRight"), 268, 345, 150, 0, 100, 0.8f, OnMusicVolumeSlide);
            slide_musicVolume.YOffset = -3;
            // The knob starts from the current audio volume, so the slider matches what is
            // playing.
            slide_musicVolume.SetKnobPosition(AudioManager.Manager.GetMusicVolume());
            m_Menu.AddSlider(slide_musicVolume);


            slide_effectVolume = new Slider(GraphicsManager.Manager.CreateSprite("joystick2_standalone"), GraphicsManager.Manager.CreateSprite("volumeBarMiddle"), GraphicsManager.Manager.CreateSprite("volumeBarLeft"), GraphicsManager.Manager.CreateSprite("volumeBarRight"), 532, 345, 150, 0, 100, 0.8f, OnEffectVolumeSlide);
            slide_effectVolume.YOffset = -3;
            slide_effectVolume.SetKnobPosition(AudioManager.Manager.GetEffectVolume());
            m_Menu.AddSlider(slide_effectVolume);

            SpriteButton nextbtn = new SpriteButton("btn_back_hd", new Vector2(400, 430), OnBackButtonPress);
            // Flipped, stretched to twice the width and half the height, and tinted fully
            // transparent, this button is an invisible touch area near the bottom of the screen.
            nextbtn.GetNode().m_SpriteEffect = SpriteEffects.FlipVertically;
            nextbtn.GetNode().m_ScaleWH = new Vector2(2, 0.5f);
            nextbtn.GetNode().m_Color = new Color(0, 0, 0, 0);
            m_Menu.AddButton(nextbtn);

            btn_AccText = new SpriteButton("accelerometerText", new Vector2(285, 163), OnAccelerometerSelected);
			btn_AccText.GetNode().m_LayerDepth = 0.1f;
			btn_AccText.GetNode().m_Scale = 0.75f;
            m_Menu.AddButton(btn_AccText);

            btn_SliderText = new SpriteButton("sliderText", new Vector2(537, 163), OnSliderSelected);
			btn_SliderText.GetNode().m_LayerDepth = 0.1f;
			btn_SliderText.GetNode().m_Scale = 0.75f;
            m_Menu.AddButton(btn_SliderText);

            // This must come after the sliders and text buttons are built, because both handlers
            // change their nodes. A stored value of 0 or -12345 picks accelerometer mode, and any
            // other value picks slider mode.
            int selectedController = StorageManager.GetData( "control" );
            if ((selectedController == 0) || (selectedController == -12345))
            {
                OnAccelerometerSelected();
            }
            else
            {
                OnSliderSelected();
            }
        }



        public override bool Update(float dTime)
        {
            return true;
        }

        public override void OnRegistered()
        {
        }

        public override void OnUnRegistered()
        {
            // Writes out "control", "accSense" and "sliderSense" as stored by this screen. The
            // volumes are not kept through StorageManager here.
            StorageManager.SaveDataToStorage();
        }

        public override bool OnPreDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        public override bool OnPostDraw(SpriteBatch spriteBatch)
        {
            return true;
        }

        public override void OnBackButtonPress()
        {
            Return();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = null;
            return false;
        }

        public override void Return()
        {
            ReturnScreen();
        }

        /// <summary>
        /// The same knob edits whichever mode is selected. Switching mode and then sliding leaves
        /// the other mode's stored value unchanged.
        /// </summary>
        private void OnSensitivitySlide( int sense )
        {
            if (m_UsingAccelerometer)
            {
                StorageManager.StoreData("accSense", sense);
            }
            else
            {
                StorageManager.StoreData("sliderSense", sense);
            }
        }

        private void OnMusicVolumeSlide( int volume )
        {
            // Values below 8 snap to silence. For example, 7 becomes 0.0 and 45 becomes 0.45.
            if (volume < 8)
            {
                volume = 0;
            }
            AudioManager.Manager.SetMusicVolume((float)volume / 100);
        }

        private void OnEffectVolumeSlide( int volume )
        {
            if (volume < 8)
            {
                volume = 0;
            }
            AudioManager.Manager.SetEffectVolume((float)volume / 100);
        }

        private void OnAccelerometerSelected()
        {
            m_UsingAccelerometer = true;
            // The selected label is drawn opaque white and the other fully transparent, so only
            // the active mode's label shows.
            btn_SliderText.GetNode().m_Color = new Color(0, 0, 0, 0);
            btn_AccText.GetNode().m_Color = new Color(255, 255, 255, 255);
            StorageManager.StoreData( "control", 0 );
            int sense = StorageManager.GetData("accSense");

            // A stored -12345 is replaced with 50, and the 50 is also saved, so later reads get
            // 50.
            if (sense == -12345)
            {
                sense = 50;
                StorageManager.StoreData("accSense", 50);
            }
            // The stored value is mapped into the slider's base-to-top range as a fraction. For
            // example, with base 0 and top 100, a value of 50 gives 0.5.
            float per = ((float)sense - slide_sensitivity.m_BaseVal) / ((float)slide_sensitivity.m_TopVal - slide_sensitivity.m_BaseVal);
            slide_sensitivity.SetKnobPosition(per);
        }

        private void OnSliderSelected()
        {
            m_UsingAccelerometer = false;
            btn_SliderText.GetNode().m_Color = new Color(255, 255, 255, 255);
            btn_AccText.GetNode().m_Color = new Color(0, 0, 0, 0);
            // Storing 1 means the constructor picks slider mode on the next visit, because only 0
            // and -12345 pick the accelerometer.
            StorageManager.StoreData("control", 1);
            int sense = StorageManager.GetData("sliderSense");

            if (sense == -12345)
            {
                sense = 50;
                StorageManager.StoreData("sliderSense", 50);
            }

            // This is the same mapping as in accelerometer mode, but it reads "sliderSense", so
            // each mode shows its own saved knob position.
            float per = ((float)sense - slide_sensitivity.m_BaseVal) / ((float)slide_sensitivity.m_TopVal - slide_sensitivity.m_BaseVal);
            slide_sensitivity.SetKnobPosition(per);
        }
    }
}
