using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

using ValmeLor.Gfx;
using ValmeLor.Gfx.Menu;
using ValmeLor.Utility;

namespace ValmeLor
{
	/// <summary>
	/// A Screen contains a menu and its associated drawables.
	/// </summary>
	public abstract class Screen
	{
        /// <summary>
        /// Draw checks the scene graph first. If its DrawScene returns true, the node list below is
        /// never drawn.
        /// </summary>
        public Scene SceneGraph = new Scene();

        protected Screen()
        {
        }

        public Screen Parent { get; set; }
        
        public bool RenderParent { get; set; }

        protected Menu m_Menu = new Menu();
        protected Vector2 m_ScreenSize = new Vector2(ScreenManager.SCREEN_WIDTH, ScreenManager.SCREEN_HEIGHT);
        public Vector2 Camera { get; set; }

        protected List<IDrawableNode> m_Nodes = new List<IDrawableNode>();
        private Dictionary<string, ButtonFunction> m_FunctionDictionary = new Dictionary<string, ButtonFunction>();

        /// <summary>
        /// Builds a new list on every call. Parent nodes come first, then this screen's nodes, then
        /// the menu. The parent's own parent is included when the parent also has RenderParent set.
        /// </summary>
        public List<IDrawableNode> GetNodeList()
        {
            var nodes = new List<IDrawableNode>();
            if (RenderParent && Parent != null)
            {
                nodes.AddRange(Parent.GetNodeList());
            }
            nodes.AddRange(m_Nodes);
            nodes.AddRange(m_Menu.GetMenuNodes());

            return nodes;
        }

		/// <summary>
		/// Updates the Screen and returns true if it is still active or false
		/// if it has finished.
		/// </summary>
		/// <param name="dTime">The delta time in milliseconds.</param>
		/// <returns></returns>
		public abstract bool Update( float dTime );

		/// <summary>
		/// Called when the Screen is registered with the ScreenController.
		/// </summary>
		public abstract void OnRegistered();

		/// <summary>
		/// Called when the Screen is unregistered with the ScreenController
		/// </summary>
		public abstract void OnUnRegistered();

		/// <summary>
		/// This is called before objects on the menu are drawn.
		/// </summary>
        /// <param name="spriteBatch">The spritebatch that is being used to draw.</param>
		public abstract bool OnPreDraw( SpriteBatch spriteBatch );

		/// <summary>
		/// This is called after objects in the menu are drawn.
		/// </summary>
        /// <param name="spriteBatch">The spritebatch that is being used to draw.</param>
		public abstract bool OnPostDraw( SpriteBatch spriteBatch );

		/// <summary>
		/// OnBackButtonPress is called when a back button press is made on the phone
		/// </summary>
		public abstract void OnBackButtonPress();

		public abstract bool NodeListRequest( out List<IDrawableNode> nodes );

		public abstract void Return();

		/// <summary>
		/// Destroys the Screen and all the controlled objects.
		/// </summary>
		public void Destroy()
		{
			// Each node is taken off the global manager's list as well. If it stayed there,
			// GetTotalNodes would keep counting it.
			if ( m_Nodes != null )
			{
				foreach ( IDrawableNode node in m_Nodes )
				{
					if ( node != null )
					{
						GraphicsManager.Manager.DestroyNode( node );
						node.Destroy();
						node.m_Active = false;
					}
				}
			}

			m_Menu.Destroy();
			// Once cleared, the screen cannot be used again. GetNodeList and CreateSprite would
			// throw after Destroy.
			m_Nodes = null;
			m_Menu = null;

			// Runs after m_Menu is cleared, so only OnUnRegistered takes effect here. The menu is
			// not unregistered a second time.
			UnRegisterEventHandlers();
		}

		/// <summary>
		/// Unregisters the Screen with the controller, which will call Destroy and then remove it from the draw list.
		/// </summary>
		protected void ReturnScreen()
		{
			ScreenManager.Manager.UnRegisterScreen( this );
		}

		/// <summary>
		/// Registers a function by name so that buttons in the screens xml file are associated with the proper method.
		/// </summary>
		/// <param name="funcName">The text associated with the function in the xml file.</param>
		/// <param name="func">The function itself.</param>
		protected void RegisterFunction( string funcName, ButtonFunction func )
		{
			// The first registration of a name wins, and later ones are ignored without error.
			// Register functions before calling LoadMenuFromXml, because buttons look up their
			// functions while the XML is parsed.
			if ( func == null || m_FunctionDictionary.ContainsKey( funcName ) )
				return;

			m_FunctionDictionary.Add( funcName, func );
		}

		private bool FindFunction( string funcName, out ButtonFunction func )
		{
			if ( m_FunctionDictionary.TryGetValue( funcName, out func ) )
			{
				return true;
			}

			func = null;
			return false;
		}

		public void RegisterEventHandlers()
		{
			if (m_Menu != null)
				m_Menu.Register();
			this.OnRegistered();
		}

		public void UnRegisterEventHandlers()
		{
			if (m_Menu != null)
				m_Menu.UnRegister();
			this.OnUnRegistered();
		}

		/// <summary>
		/// Always returns true, even when the file cannot be read.
		/// </summary>
		protected bool LoadMenuFromXml( string xmlFile )
		{
            using XmlReader xmlReader = FileHandler.loadXmlFile(xmlFile);
			if ( xmlReader != null )
			{
				while (xmlReader.Read())
				{
					// Matches start and end tags by name. End tags have no attributes, so the
					// creators ignore them.
					if ( xmlReader.Name == "sprite" )
					{
						CreateSprite( xmlReader );
					}
					if ( xmlReader.Name == "spriteButton" )
					{
						CreateSpriteButton( xmlReader );
					}
				}

			}
			
			return true;
		}

		private void CreateSprite( XmlReader xmlReader )
		{
			if ( xmlReader.AttributeCount > 0 )
			{
				Sprite sprite = null;
				Vector2 pos = new Vector2();
				float depth = 0;


				// Attributes can come in any order. An "image" with an unknown texture name leaves
				// the sprite null and drops the element. InvariantCulture keeps "1.5" parsing the
				// same on every locale.
				for ( int i = 0; i < xmlReader.AttributeCount; ++i )
				{
					xmlReader.MoveToAttribute( i );
					if ( xmlReader.Name == "image" )
					{
                        sprite = GraphicsManager.Manager.CreateSprite(xmlReader.Value);
					}
					if ( xmlReader.Name == "x" )
					{
						pos.X = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "y" )
					{
						pos.Y = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "z" )
					{
						depth = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
				}

                if (sprite == null)
                    return;

				sprite.m_Position = pos;
				sprite.m_LayerDepth = depth;

				m_Nodes.Add( sprite );
			}
		}

		private void CreateSpriteButton( XmlReader xmlReader )
		{
			if ( xmlReader.AttributeCount > 0 )
			{
				string image = null;
				Vector2 pos = new Vector2();
				float depth = 0;
				ButtonFunction buttonFunction = null;
				float scale = 1;
				int bounds = 0;

				for ( int i = 0; i < xmlReader.AttributeCount; ++i )
				{
					xmlReader.MoveToAttribute( i );
					if ( xmlReader.Name == "image" )
					{
						image = xmlReader.Value;
					}
					if ( xmlReader.Name == "x" )
					{
						pos.X = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "y" )
					{
						pos.Y = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "z" )
					{
						depth = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "scale" )
					{
						scale = float.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "bound" )
					{
						bounds = int.Parse( xmlReader.Value, CultureInfo.InvariantCulture );
					}
					if ( xmlReader.Name == "func" )
					{
						FindFunction( xmlReader.Value, out buttonFunction );
                    }
				}

                // A button whose func is missing or not registered is skipped without a message.
                if (buttonFunction == null)
                    return;

                SpriteButton button = new SpriteButton(image, pos, buttonFunction);
				button.GetNode().m_LayerDepth = depth;
				button.GetNode().m_Scale = scale;
				button.m_BoundsVariance = bounds;

				m_Menu.AddButton( button );
			}
		}
	}
}
