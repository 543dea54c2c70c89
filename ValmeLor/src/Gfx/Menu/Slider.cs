/*
 * Horizontal slider made of a track sprite and a knob sprite, with an optional tiled track and end
 * caps. Register subscribes OnDrag to free drags. A drag that starts near the track maps its end x
 * to an integer between m_BaseVal and m_TopVal, passes it to the callback and moves the knob
 * there. SetKnobPosition places the knob from a 0 to 1 fraction without calling the callback.
 */
using ValmeLor.Input;
using ValmeLor.Utility;
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx.Menu
{
    public class Slider
    {
        /// <summary>
        /// Added to m_PosY for the knob's y. It is still 0 while a constructor runs, so a change
        /// only shows after the next drag or SetKnobPosition.
        /// </summary>
        public float       YOffset;
        public int         Padding = 20;
        public int         m_BaseVal;
        public Sprite      m_KnobSprite;
        private readonly Rectangle  m_Bounds;
        private readonly SliderFunction m_Function;
        private readonly float      m_PosY;
        private float      m_PosX;
        public Sprite      m_SliderSprite;
        public Sprite      m_SliderSpriteLeft;
        public Sprite      m_SliderSpriteRight;
        public int         m_TopVal;

        public Slider( Sprite  knob , Sprite slider , float x , float y , int baseVal , int topVal , 
                       SliderFunction function )
        {
            m_KnobSprite = knob;
            m_SliderSprite = slider;
            m_TopVal = topVal;
            m_BaseVal = baseVal;
            m_PosX = x;
            m_PosY = y;
            m_Function = function;

            m_SliderSprite.m_Position = new Vector2( x , y );
            m_SliderSprite.m_LayerDepth = 0.6f;

            m_KnobSprite.m_Position = new Vector2( x , y );
            m_KnobSprite.m_LayerDepth = 0.7f;

            // The hit area is the track sprite's bounds at construction; moving the sprite later
            // leaves it unchanged.
            m_Bounds = m_SliderSprite.GetBounds();
        }

        public Slider( Sprite  knob , Sprite slider , Sprite leftSide , Sprite rightSide , 
                       float      x , float  y , int    width , int    baseVal , int topVal , float scale , 
                       SliderFunction  function )
        {
            m_KnobSprite = knob;
            m_SliderSprite = slider;
            m_TopVal = topVal;
            m_BaseVal = baseVal;
            m_PosX = x;
            m_PosY = y;
            m_Function = function;

            m_SliderSprite.m_Scale = scale;
            m_SliderSprite.m_Position = new Vector2( x , y );
            // Passes width in unscaled units: a width of 300 at scale 1.5 gives 200.
            m_SliderSprite.SetTiled( (int)( width / scale ) );
            m_SliderSprite.m_LayerDepth = 0.55f;

            m_SliderSpriteLeft = leftSide;
            m_SliderSpriteLeft.m_Scale = scale;
            // Positions act as centres. With x 400, width 300 and a cap 20 wide, the left cap sits
            // at 400 - 150 - 10 = 240, just outside the track; width/2 is integer division.
            m_SliderSpriteLeft.m_Position = new Vector2(x - width/2 - 
                                                        m_SliderSpriteLeft.GetBounds().Width / 2, y);
            m_SliderSpriteLeft.m_LayerDepth = 0.6f;

            m_SliderSpriteRight = rightSide;
            m_SliderSpriteRight.m_Scale = scale;
            m_SliderSpriteRight.m_Position = new Vector2(x + width/2 + 
                                                        m_SliderSpriteRight.GetBounds().Width / 2, y);
            m_SliderSpriteRight.m_LayerDepth = 0.6f;


            m_KnobSprite.m_Scale = scale;
            m_KnobSprite.m_Position = new Vector2( x , y + YOffset );
            m_KnobSprite.m_LayerDepth = 0.7f;


            // Uses the same centre convention: the hit box spans width pixels centred on x and
            // takes the scaled track's height.
            m_Bounds = new Rectangle
                {
                    X = (int)( x - width / 2 ),
                    Y = (int)( y - m_SliderSprite.GetBounds().Height / 2 ),
                    Width = width,
                    Height = m_SliderSprite.GetBounds().Height
                };
        }

        public Sprite GetKnobSprite() 
        {
            return m_KnobSprite;
        }

        public Sprite GetSliderSprite()
        {
            return m_SliderSprite;
        }

        public void Register()
        {
            InputManager.Manager._FreeDragHandler += OnDrag;
        }

        public void UnRegister()
        {
            InputManager.Manager._FreeDragHandler -= OnDrag;
        }

        public void Destroy()
        {
            GraphicsManager.Manager.DestroyNode( m_KnobSprite );
            GraphicsManager.Manager.DestroyNode( m_SliderSprite );
            GraphicsManager.Manager.DestroyNode( m_SliderSpriteLeft );
            GraphicsManager.Manager.DestroyNode( m_SliderSpriteRight );
            UnRegister();
        }

        public void OnDrag( object sender, DragEventArgs e )
        {
            Rectangle r = m_Bounds;

            if( Maths.DoesPointIntersectRect( new Vector2( e.startX , e.startY ) , 
                                              Maths.ExpandRectangle( r , Padding ) ) )
            {
                // Pixels per unit is Width / (top - base). With X 100, Width 200 and a range of 0
                // to 100 that is 2, so endX 150 gives 25; the int cast truncates toward zero.
                int value = (int)(( e.endX - r.X ) / ( r.Width / ( (float)m_TopVal - m_BaseVal ) ) +
                            m_BaseVal);
                float posX = e.endX;

                // Clamps on both value and pixel position: endX 320 gives 110, so value becomes
                // 100 and the knob stops at 300.
                if( value > m_TopVal || posX > r.X + r.Width )
                {
                    value = m_TopVal;
                    posX = r.X + r.Width;
                }
                if( value < m_BaseVal || posX < r.X )
                {
                    value = m_BaseVal;
                    posX = r.X;
                }

                // Runs for each drag event that passes the start-point test.
                m_Function( value );
                m_KnobSprite.m_Position = new Vector2( posX , m_PosY + YOffset );
            }
        }

        public void SetKnobPosition( float value )
        {
            Rectangle r = m_Bounds;
            // Does not clamp: 0.5 on the example track gives 100 + 200 * 0.5 = 200, and values
            // outside 0 to 1 put the knob off the track.
            float posX = r.Width*value + r.X;

            m_KnobSprite.m_Position = new Vector2(posX , m_PosY + YOffset);
        }
    }
}
