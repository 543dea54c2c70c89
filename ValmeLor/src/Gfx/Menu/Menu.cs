using System.Collections.Generic;

namespace ValmeLor.Gfx.Menu
{
	/// <summary>
	/// The controls of one screen: it hands them input while registered, updates and destroys them,
	/// and gives their nodes to the screen for drawing.
	/// </summary>
	public class Menu
	{
		private readonly List<Button> m_Buttons = new List<Button>();
		private readonly List<Slider> m_Sliders = new List<Slider>();
		private readonly List<SlideSelector> m_Selectors = new List<SlideSelector>();

		public void AddButton( Button button )
		{
			m_Buttons.Add( button );
		}

		public void AddSlider( Slider slider )
		{
			m_Sliders.Add( slider );
		}

		public void AddSliderSelection( SlideSelector selector )
		{
			m_Selectors.Add( selector );
		}

		/// <summary>
		/// Button sprites, slider parts and selector dots. A selector's items are the screen's own
		/// nodes, so they are not listed again.
		/// </summary>
		public List<IDrawableNode> GetMenuNodes()
		{
			var nodes = new List<IDrawableNode>();
			foreach ( Button button in m_Buttons )
				nodes.Add( button.GetNode() );
			foreach ( Slider slider in m_Sliders )
				nodes.AddRange( new IDrawableNode[] { slider.m_SliderSprite, slider.m_SliderSpriteLeft, slider.m_SliderSpriteRight, slider.m_KnobSprite } );
			foreach ( SlideSelector selector in m_Selectors )
				nodes.AddRange( selector.m_SelectionDots );
			nodes.RemoveAll( node => node == null );
			return nodes;
		}

		public void Update( float dTime )
		{
			foreach ( SlideSelector selector in m_Selectors )
				selector.Update( dTime );
		}

		public void Register()
		{
			m_Buttons.ForEach( b => b.Register() );
			m_Sliders.ForEach( s => s.Register() );
			m_Selectors.ForEach( s => s.Register() );
		}

		public void UnRegister()
		{
			m_Buttons.ForEach( b => b.UnRegister() );
			m_Sliders.ForEach( s => s.UnRegister() );
			m_Selectors.ForEach( s => s.UnRegister() );
		}

		public void Destroy()
		{
			m_Buttons.ForEach( b => b.Destroy() );
			m_Sliders.ForEach( s => s.Destroy() );
			m_Selectors.ForEach( s => s.Destroy() );
			m_Buttons.Clear();
			m_Sliders.Clear();
			m_Selectors.Clear();
		}
	}
}
