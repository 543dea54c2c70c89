using System.Collections.Generic;
using ValmeLor.Input;
using ValmeLor.Utility;

/// <summary>
///   Class describing a slideable selection menu for choosing things like student pictures and race pictures 
/// </summary>
namespace ValmeLor.Gfx.Menu
{
    /// <summary>
    ///   Class describing a slideable selection menu for choosing things like student pictures and race pictures 
    /// </summary>
    public class SlideSelector
    {
        /// <summary>
        /// Milliseconds, if dTime is in milliseconds: after this long without a tap or drag the
        /// selector starts snapping to the nearest item.
        /// </summary>
        private const float m_TouchTime = 50.0f;
        private readonly SlideSelectorFunction m_ItemFunction;
        private readonly Sprite[] m_SpriteItems;
        public Sprite[] m_SelectionDots;
        private readonly int m_XPos;
        private readonly int m_YPos;
        public int CollisionRectangleExpand;
        private bool m_ButtonMovement;
        private int m_CurrentSelection;
        private float m_CurrentTouchSelection;
        private readonly float m_Scale = 1.0f;
        private readonly float m_Sensitivity = 0.1f;
        private readonly int m_Width = 450;

        private float m_Timer;
        /// <summary>
        /// Constructor - scale is visual width of item in relation to collision width
        /// </summary>
        public SlideSelector(Sprite[] sprites, SlideSelectorFunction function, int x, int y, int width, float sensitivity, float scale)
        {
            m_SpriteItems = sprites;
            m_ItemFunction = function;
            m_XPos = x;
            m_YPos = y;
            m_Width = width;
            m_Sensitivity = sensitivity;

            m_Scale = scale;

            var circles = new List<Sprite>();

            for (int i = 0; i < sprites.Length; i++)
            {
                Sprite circleSprite = GraphicsManager.Manager.CreateSprite("volumeKnob");

                // Dots shrink as items grow past 8 but never more than 1.25 times smaller; with 16
                // items the factor is 2, with 4 it stays 1.25.
                var factor = sprites.Length/8.0f;
                if (factor < 1.25f)
                    factor = 1.25f;
                circleSprite.m_Scale /= factor;
                // Dot spacing is one and a half dot widths, centred on x 400. With 3 dots of width
                // 20, dotSpacing is 30 and the dots sit at 370, 400 and 430.
                int dotSpacing = circleSprite.GetBounds().Width + circleSprite.GetBounds().Width/2;
                circleSprite.m_Position =
                    new Microsoft.Xna.Framework.Vector2(400 - sprites.Length*dotSpacing/2.0f + (i)*dotSpacing + dotSpacing/2.0f, 420);
                circles.Add(circleSprite);
            }

            m_SelectionDots = circles.ToArray();
        }

        /// <summary>
        /// Method to update all images with the current offset 
        /// </summary>
        public void Update(float dTime)
        {
            for (int i = 0; i < m_SpriteItems.Length; i++)
            {
                // Offset of each item from the current fractional selection, so the selected item
                // sits at m_XPos and its neighbours one width to either side.
                float pos = i - m_CurrentTouchSelection;
                m_SpriteItems[i].m_Scale = m_Scale;
                m_SpriteItems[i].m_Position =
                    new Microsoft.Xna.Framework.Vector2(m_XPos + (pos)*m_Width, m_YPos);
            }
            // The rounded selection is clamped into range, so an empty sprite array leaves it at
            // -1 and later indexing would fail.
            m_CurrentSelection = Maths.FloatToIntRounded(m_CurrentTouchSelection);
            if (m_CurrentSelection < 0)
                m_CurrentSelection = 0;
            if (m_CurrentSelection >= m_SpriteItems.Length)
                m_CurrentSelection = m_SpriteItems.Length - 1;

            m_Timer += dTime;
            if (m_Timer > m_TouchTime)
                m_CurrentTouchSelection += (m_CurrentSelection - m_CurrentTouchSelection)/10;

            for (int i = 0; i < m_SelectionDots.Length; i++)
            {
                if (i == m_CurrentSelection)

                    m_SelectionDots[i].m_Color = Microsoft.Xna.Framework.Color.Lime;
                else
                    m_SelectionDots[i].m_Color = Microsoft.Xna.Framework.Color.LightGray;
            }
        }

        /// <summary>
        ///   Method to start listening for input events 
        /// </summary>
        public void Register()
        {
            InputManager.Manager._TapHandler += new TouchScreenTap(OnPress);
            InputManager.Manager._FreeDragHandler += new TouchScreenFreeDrag(OnDrag);
            InputManager.Manager._ButtonPressHandler += new ButtonPress(OnButtonPress);
        }

        /// <summary>
        ///   Method to stop listening for input events 
        /// </summary>
        public void UnRegister()
        {
            InputManager.Manager._TapHandler -= new TouchScreenTap(OnPress);
            InputManager.Manager._FreeDragHandler -= new TouchScreenFreeDrag(OnDrag);
            InputManager.Manager._ButtonPressHandler -= new ButtonPress(OnButtonPress);
        }

        /// <summary>
        ///   Method to clean itself up and remove itself from scene graph 
        /// </summary>
        public void Destroy()
        {
            foreach (Sprite sprite in m_SpriteItems)
            {
                GraphicsManager.Manager.DestroyNode(sprite);
            }
            foreach (Sprite dot in m_SelectionDots)
            {
                GraphicsManager.Manager.DestroyNode(dot);
            }

            UnRegister();
        }

        /// <summary>
        ///   Method called from the input handler when something has been pressed - collision detection, calling of function 
        /// </summary>
        public void OnPress(object sender, TapEventArgs e)
        {
            // A tap only selects when the slider is within half an item of rest, so a tap during a
            // slide does not pick the item under motion. Touches at y 100 or less are ignored.
            if (e.posY>100 && m_CurrentSelection - m_CurrentTouchSelection < 0.5f && m_CurrentSelection - m_CurrentTouchSelection > -0.5f && Maths.DoesPointIntersectRect(new Microsoft.Xna.Framework.Vector2(e.posX, e.posY), Maths.ExpandRectangle(m_SpriteItems[m_CurrentSelection].GetBounds(), CollisionRectangleExpand)))
            {
                InputManager.Manager.VibrateControl(0, 40f);
                m_ItemFunction(m_CurrentSelection);
            }
            // Any tap, hit or not, restarts the snap delay.
            m_Timer = 0;
        }
       
        /// <summary>
        ///   Method called from the input handler when a free movement has ocurred -  example slide to change from image to image 
        /// </summary>
        public void OnDrag(object sender, DragEventArgs e)
        {
            // Only drags that start between y 100 and 380 move the slider.
            if (e.startY > 100 && e.startY < 380)
            {
                // Dragging left (start x greater than end x) advances the selection; with
                // sensitivity 0.1 a 10-pixel drag moves one item.
                m_CurrentTouchSelection += (e.startX - e.endX)*m_Sensitivity;
                if (m_CurrentTouchSelection < 0)
                    m_CurrentTouchSelection = 0;
                // With an empty sprite array this sets the selection to -1 after the 0 clamp
                // above.
                if (m_CurrentTouchSelection >= m_SpriteItems.Length - 1)
                    m_CurrentTouchSelection = m_SpriteItems.Length - 1;
                m_Timer = 0;
            }
        }
       
        /// <summary>
        /// Method called if a button was pressed 
        /// </summary>
        public void OnButtonPress(object sender, ButtonPressArgs e)
        {
            if (e.Pressed)
            {
                if (e.Button == Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft)
                {
                    // Offsetting by 0.6 makes the next rounding land one item over, and the easing
                    // then settles on it.
                    m_CurrentTouchSelection = m_CurrentSelection - 0.6f;
                }
                if (e.Button == Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight)
                {
                    m_CurrentTouchSelection = m_CurrentSelection + 0.6f;
                }
                if (e.Button == Microsoft.Xna.Framework.Input.Buttons.A)
                {
                    m_ItemFunction(m_CurrentSelection);
                }
            }
        }

        /// <summary>
        /// Method to set the position to the given values - slider manipulation  
        /// </summary>
        public void SetSelection(int selection)
        {
            // Sets both values so no easing runs; selection is not range-checked here.
            m_CurrentSelection = selection;
            m_CurrentTouchSelection = selection;
        }

        public IDrawableNode GetNode(int item)
        {
            return m_SpriteItems[item];
        }
    }
}
