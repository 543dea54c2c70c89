using System.Collections.Generic;
using ValmeLor.Input;
using ValmeLor.Utility;

/// <summary>
///   Class describing a grid layout for buttons which to overlay on the screen - not to be used in world scene
/// </summary>
namespace ValmeLor.Gfx.Menu
{
    public class ButtonGrid
    {
        protected ButtonGridFunction m_Function;
        protected List<IDrawableNode> m_Nodes = new List<IDrawableNode>();

        /// <summary>
        /// Method to construct the button grid  
        /// </summary>
        public ButtonGrid(string image)
        {
        }

        /// <summary>
        ///   Method to start listening for input events 
        /// </summary>
        public void Register()
        {
            // Adding a new delegate over the same method is matched by value on removal, so
            // UnRegister detaches it; calling Register twice subscribes twice and fires OnPress
            // twice per tap.
            InputManager.Manager._TapHandler += new TouchScreenTap(OnPress);
        }

        /// <summary>
        ///   Method to stop listening for input events 
        /// </summary>
        public void UnRegister()
        {
            InputManager.Manager._TapHandler -= new TouchScreenTap(OnPress);
        }

        /// <summary>
        ///   Method to clean itself up 
        /// </summary>
        public void Destroy()
        {
            foreach (IDrawableNode node in m_Nodes)
            {
                GraphicsManager.Manager.DestroyNode(node);
            }
            // UnRegister follows so later taps stop reaching OnPress.
            m_Function = null;
            UnRegister();
        }

        /// <summary>
        ///   Method called from the input handler when something has been pressed - collision detection, calling of function 
        /// </summary>
        public void OnPress(object sender, TapEventArgs e)
        {
            for (int i = 0; i < m_Nodes.Count; i++)
            {
                // Each node's bounds are grown by 20 before the hit test, giving a larger touch
                // target than the drawn image.
                if (m_Nodes[i] != null &&
                    Maths.DoesPointIntersectRect(new Microsoft.Xna.Framework.Vector2(e.posX, e.posY),
                                                 Maths.ExpandRectangle(m_Nodes[i].GetBounds(), 20)))
                {
                    // Overlapping expanded bounds can call the function for several indices on one
                    // tap. m_Function is null after Destroy or when none was set, and is then skipped.
                    if (m_Function != null)
                        m_Function(i);
                }
            }
        }

        /// <summary>
        /// Method to return a refernce to the sprite at the given index 
        /// </summary>
        public IDrawableNode GetNode(int index)
        {
            return m_Nodes[index];
        }
    }
}
