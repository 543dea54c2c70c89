/*
 * Tappable menu element. Register hooks OnPress to the input manager's tap event. A tap inside the
 * node's bounds, widened by m_BoundsVariance through Maths.ExpandRectangle, vibrates controller 0
 * and runs m_Function. Only when m_Function is null does it run m_FunctionSelect with m_Index
 * instead.
 */
using Microsoft.Xna.Framework;
using ValmeLor.Input;
using ValmeLor.Utility;

namespace ValmeLor.Gfx.Menu 
{
	public class Button 
    {
        protected const int         BOUNDS_VARIANCE_DEFAULT = 20;
        public int                  m_BoundsVariance { get; set;}
        protected ButtonFunction         m_Function;
        protected ButtonFunctionSelect   m_FunctionSelect;
        protected int               m_Index;
        protected IDrawableNode     m_Node;

		public void Register() 
        {
			InputManager.Manager._TapHandler += OnPress;
		}

		public void UnRegister() 
        {
			InputManager.Manager._TapHandler -= OnPress;
		}

		public void Destroy() 
        {
			GraphicsManager.Manager.DestroyNode( m_Node );
			m_Node = null;
            m_Function = null;
            m_FunctionSelect = null;
			// Unsubscribing stops taps from reaching a button whose node and callbacks are gone;
			// OnPress also does nothing while m_Node is null.
			UnRegister();
		}

		public void OnPress( object sender, TapEventArgs e ) 
        {
			if( m_Node != null && Maths.DoesPointIntersectRect( new Vector2( e.posX, e.posY ), Maths.ExpandRectangle( m_Node.GetBounds(), m_BoundsVariance ) ) ) 
            {
				InputManager.Manager.VibrateControl( 0, 40f );
                if (m_Function != null)
                    m_Function();
                else
                    if (m_FunctionSelect != null)
                        m_FunctionSelect(m_Index);
            }
		}

		public IDrawableNode GetNode() 
        {
			return m_Node;
		}
	}
}
