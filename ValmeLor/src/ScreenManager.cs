/*
 * Holds a stack of screens in which only the top one has its event handlers registered and is
 * updated and drawn. Initialize creates the static Manager. Each frame, Update runs input, then
 * audio, then the top screen, and Draw hands the top screen to GraphicsManager. Shutdown only sets
 * a flag; the next Update then destroys every screen and clears Active and the initialized flag.
 * Draw in that phase draws null and returns false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Input;
using ValmeLor.Audio;
using ValmeLor.Gfx;
using ValmeLor.Input;

namespace ValmeLor 
{
	public class ScreenManager
    {
        public static ScreenManager Manager;

        public static int SCREEN_WIDTH = 800;
        public static int SCREEN_HEIGHT = 480;

        private static bool m_HasInitialized;

        private readonly Stack<Screen> m_ScreenStack = new Stack<Screen>();
        private static bool m_ShutDownPhase;
        private bool m_BackWasDown;

        public static bool Active { get; set; }

        public static void Initialize()
        {
            if( !m_HasInitialized ) 
            {
                Manager = new ScreenManager();
                m_HasInitialized = true;
                // Cleared here because Destroy leaves it set; without this, a restart after
                // shutdown would destroy everything on its first Update.
                m_ShutDownPhase = false;
                Active = true;
            } else {
                throw new Exception( "Screen Manager has already been initialized - shutdown the manager first " );
            }
        }

        public ScreenManager()
        {
            
        }

        public static void Shutdown()
        {
            m_ShutDownPhase = true;
        }

        private void Destroy()
        {
            // Each call removes the current top, since UnRegisterScreen only acts on the top, so
            // screens go newest first.
            while( m_ScreenStack.Count > 0 ) 
            {
                UnRegisterScreen( m_ScreenStack.Peek() );
            }

            Active = false;
            m_HasInitialized = false;
        }

         
        public bool RegisterScreen( Screen screen )
        {
            if( screen != null ) 
            {
                //Get the last screen and make sure its event handlers are killed
                if( m_ScreenStack.Count > 0 ) 
                {
                    Screen top = m_ScreenStack.Peek();

                    if( top != null )
                        top.UnRegisterEventHandlers();
                }

                // Pushing before registering makes the new screen the top with live handlers,
                // while the one below stays silent.
                m_ScreenStack.Push( screen );
                screen.RegisterEventHandlers();

                return true;
            }
            return false;
        }

        public bool UnRegisterScreen( Screen screen )
        {
            if( screen != null ) 
            {
                if ( m_ScreenStack.Count > 0 ) 
                {
                    // A screen below the top is left in place, and the call returns false.
                    if( screen == m_ScreenStack.Peek() ) 
                    {
                        screen.Destroy();
                        m_ScreenStack.Pop();

                        screen = null;

                        if( m_ScreenStack.Count > 0 ) 
                        {
                            Screen top = m_ScreenStack.Peek();

                            // The newly exposed screen gets its handlers back, reversing what
                            // RegisterScreen did when it was covered.
                            if( top != null )
                                top.RegisterEventHandlers();
                        }
                        return true;
                    }

                }

            }
            return false;
        }

        public bool Update( float dTime )
        {
            if( m_ShutDownPhase ) 
            {
                Destroy();
            } else {
                //Update managers
                InputManager.Manager.Update();
                // Managers update first, so the screen runs after this frame's input and audio
                // updates.
                AudioManager.Manager.Update( dTime );

                if( m_ScreenStack.Count > 0 ) 
                {

                    // Check for a back button press
                    Screen top = m_ScreenStack.Peek();
                    if( top != null ) 
                    {
                        // Pad one's Back (the phone's back key) calls OnBackButtonPress once, on the
                        // frame it goes down; holding it does not repeat.
                        bool backDown = GamePad.GetState(Microsoft.Xna.Framework.PlayerIndex.One).Buttons.Back == ButtonState.Pressed;
                        if( backDown && !m_BackWasDown )
                            top.OnBackButtonPress();
                        m_BackWasDown = backDown;

                        // The top screen's result becomes the frame result; an empty stack or a
                        // shutdown frame gives false.
                        return top.Update( dTime );
                    }
				}
            }
            return false;
        }

        public bool Draw( float dTime )
        {
            if ( m_ShutDownPhase ) 
            {
                GraphicsManager.Manager.Draw( null, dTime );
            } else {
                if( m_ScreenStack.Count > 0 ) 
                {
                    Screen top = m_ScreenStack.Peek();
                    if( top != null ) 
                    {
                        GraphicsManager.Manager.Draw( top, dTime );
                    }
                }
                // Returns true whenever not shutting down, even if the stack is empty and nothing
                // was drawn.
                return true;
            }

            return false;
        }

        public void ShutDown()
        {

        }
    }

}
