/*
 * Keeps a single static instance that owns sprite drawing, the named sub-textures read from sprite
 * sheets and the fonts. Initialize must run first: it creates that instance and sets the
 * back-buffer preferences. SetGraphicsDevice must then supply a device before anything is drawn,
 * because it creates the SpriteBatch, the BasicEffect and a 1x1 white pixel. Each frame, Draw
 * clears the screen and sets the render states. It then lets the screen's scene graph draw, or
 * opens one sprite batch in which every node of the screen is updated and then drawn. Factory
 * methods build sprites, text and 3D nodes from the loaded textures and content.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ValmeLor;
using ValmeLor.Assets;
using ValmeLor.Gfx._3D;
using ValmeLor.Utility;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using ValmeLor.Physics;

namespace ValmeLor.Gfx
{
	/// <summary>
	/// Manages the rendering to screen
	/// </summary>
	public class GraphicsManager
	{
		/// <summary>
		/// These are static and writable so that Initialize can swap them for portrait before the
		/// constructor reads them for the aspect ratio.
		/// </summary>
		private static int SCREEN_WIDTH = 800;
		private static int SCREEN_HEIGHT = 480;

		public const int FRAME_RATE = 30;

		/// <summary>
		/// Set by Initialize and cleared by Shutdown, so it is null outside that window.
		/// </summary>
		public static GraphicsManager Manager = null;

		private static bool m_HasInitialized = false;

        private static GraphicsDeviceManager m_GraphicsDeviceManager = null;

        /// <summary>
        /// A 45 degree field of view with near and far planes at 1 and 1000, computed once in the
        /// constructor.
        /// </summary>
        private Matrix m_ProjectionMatrix { get; set; }

		/// <summary>
		/// Nodes made by the factory methods are added here and removed by DestroyNode. Draw does
		/// not walk this list; it draws the screen's node list.
		/// </summary>
		private List<IDrawableNode> m_NodeList = null;
		private List<SpriteFont> m_Fonts = new List<SpriteFont>();
		/// <summary>
		/// Searched by name in order, so when two sheets share a sprite name the one loaded first
		/// wins.
		/// </summary>
		private List<SubTexture> m_TextureList = null;
		/// <summary>
		/// Passed by ref to TextureManager.getSpritesFromXML, which fills it with the sheet
		/// textures.
		/// </summary>
		private List<Texture2D> m_TextureData = new List<Texture2D>();

		private SpriteBatch m_SpriteBatch = null;
		private GraphicsDevice m_GraphicsDevice = null;

		private SubTexture m_LoadingTexture = null;
		/// <summary>
		/// A white texel that is tinted and stretched to draw solid rectangles and the loading bar.
		/// </summary>
		private Texture2D m_Pixel = null;

		/// <summary>
		/// Multiplies the scale of both strings on the splash screen.
		/// </summary>
		public float m_LoadingFontSize = 1.0f;

		/// <summary>
		/// Counts Draw calls since the last GetNumDraws.
		/// </summary>
		private int m_Draws = 0;

		private FPSCounter m_FPSCounter = null;

		/// <summary>
		/// Chooses the sort mode of the sprite batch in Draw.
		/// </summary>
		private bool m_DrawingImmediate = false;

		public GraphicsManager()
		{
			m_TextureList = new List<SubTexture>();
			m_NodeList = new List<IDrawableNode>();

			m_RasterState = new RasterizerState( );

			m_FPSCounter = new FPSCounter();

			// Landscape gives 800/480, about 1.667; portrait gives 480/800 = 0.6.
			m_ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
				MathHelper.ToRadians(45), (float)SCREEN_WIDTH / SCREEN_HEIGHT,
				1.0f, 1000.0f);
		}

		private void Destroy()
		{

		}

		public static void Initialize( GraphicsDeviceManager manager )
        {
            Initialize(manager, true);
        }

		public static void Initialize( GraphicsDeviceManager manager, bool landscape )
		{
            // The swap happens before the initialized check and cannot be undone by a later
            // landscape call in the same run.
            if (!landscape)
            {
                SCREEN_WIDTH = 480;
                SCREEN_HEIGHT = 800;
            }

			if ( !m_HasInitialized )
			{
				m_GraphicsDeviceManager = manager;

				Manager = new GraphicsManager();

				m_HasInitialized = true;

				// These are only preferences, which the GraphicsDeviceManager applies when it
				// creates or resets the device.
				m_GraphicsDeviceManager.IsFullScreen = true;
				m_GraphicsDeviceManager.PreferMultiSampling = true;
				m_GraphicsDeviceManager.PreferredBackBufferWidth = SCREEN_WIDTH;
				m_GraphicsDeviceManager.PreferredBackBufferHeight = SCREEN_HEIGHT;
			}
			else
			{
				throw new Exception( "Graphics Manager has already been initialized - shutdown the manager first ");
			}
		}

		/// <summary>
		/// Afterwards Initialize may be called again, and any use of Manager in the meantime
		/// dereferences null.
		/// </summary>
		public static void Shutdown()
		{
			Manager.Destroy();
			Manager = null;
			m_HasInitialized = false;
		}

		public void SetGraphicsDevice( GraphicsDevice device )
		{
			// A null device is ignored, so the batch, effect and pixel stay unset.
			if ( device != null )
			{
				m_GraphicsDevice = device;
				m_SpriteBatch = new SpriteBatch( m_GraphicsDevice );
				basicEffect = new BasicEffect(m_GraphicsDevice);

				m_Pixel = new Texture2D( m_GraphicsDevice, 1, 1, false, SurfaceFormat.Color );
				m_Pixel.SetData<Color>(new Color[] { Color.White } );

				// DebugDraw draws with the same device and batch as this manager.
				DebugDraw._device = device;
				DebugDraw._batch = m_SpriteBatch;
			}
		}

		RasterizerState m_RasterState;

		public void SetWireFrame(bool wireframeOn)
		{
			// A fresh state object is made on each call because XNA state objects cannot be
			// changed once they have been bound to the device. The new one takes effect at the
			// next Draw.
			m_RasterState = new RasterizerState( );

			if (wireframeOn)
				m_RasterState.FillMode = FillMode.WireFrame;
			else
				m_RasterState.FillMode = FillMode.Solid;
		}

		/// <summary>
		/// Draws the supplied screen
		/// </summary>
		/// <param name="screen">The screen to draw.</param>
		/// <param name="dTime">The delta time in milliseconds</param>
		public void Draw( Screen screen, float dTime )
		{
			//Wireframe toggle
			m_GraphicsDevice.RasterizerState = m_RasterState;

            if (m_GraphicsDevice != null)
            {
                m_GraphicsDevice.Clear(Color.Black);
                m_GraphicsDevice.BlendState = BlendState.AlphaBlend;
                m_GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                m_GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

                if (screen != null && screen.SceneGraph != null)
				{
					// When the scene graph reports that it drew the frame, the method returns
					// here. The sprite pass, the FPS counter and the draw count are then skipped
					// for that frame.
					if (screen.SceneGraph.DrawScene(m_SpriteBatch))
						return;
				}
				
				// Immediate draws each sprite as it is submitted. FrontToBack sorts by layer
				// depth, so sprites with higher depth are drawn later and land on top.
				if (m_DrawingImmediate)
				{
					m_SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend);
				}
				else
				{
					m_SpriteBatch.Begin(SpriteSortMode.FrontToBack, BlendState.AlphaBlend);
				}

				if ( screen != null )
				{
					screen.OnPreDraw( m_SpriteBatch );
					// Each node is updated and then drawn in the same pass, so node updates run
					// once per drawn frame. Null entries are skipped.
					foreach (IDrawableNode node in screen.GetNodeList())
					{
						if ( node != null )
						{
							node.Update( dTime );
							node.Draw( m_SpriteBatch );
						}
					}
					
					screen.OnPostDraw(m_SpriteBatch);
				}


				m_SpriteBatch.End( );

			}

			m_FPSCounter.updateTimer( dTime );
			m_FPSCounter.addFrame( );

			m_Draws++;
		}

		/// <summary>
		/// It only issues batch draws, so the caller must wrap it in Begin and End on this
		/// manager's batch.
		/// </summary>
		public void DrawSplash()
		{
			if ( m_GraphicsDevice != null )
			{
				m_LoadingTexture = GetSubTexture( "splash_screen" );
				SubTexture loadingLogo = GetSubTexture ("game_loading");

				if ( m_LoadingTexture != null )
				{
					// The splash image is stretched to a fixed 800x480 area at depth 0, so it lies
					// under the logo at 0.1 and the bar and text at 1.0.
					m_SpriteBatch.Draw( m_LoadingTexture.Texture,
						new Rectangle( 0, 0, 800, 480 ),
						m_LoadingTexture.Dimensions,
						Color.White, 0.0f,
						new Vector2(0,0), SpriteEffects.None, 0.0f );
				}

				if ( loadingLogo != null )
				{
					m_SpriteBatch.Draw( loadingLogo.Texture,
						new Rectangle(350, 175, loadingLogo.Dimensions.Width, loadingLogo.Dimensions.Height),
						loadingLogo.Dimensions,
						Color.White, 0.0f, 
						new Vector2(0,0), SpriteEffects.None, 0.1f  );
				}

				if ( m_Fonts.Count > 0 && m_Fonts[0] != null ) 
				{
					m_SpriteBatch.DrawString( m_Fonts[0], "LOADING",
						new Vector2(532, 350),
						Color.Black, 0.0f, new Vector2(0,0), 0.75f * m_LoadingFontSize,
						SpriteEffects.None, 1.0f);

					// The bar is twice the percentage in pixels. At 50% it is 100 px wide, and at
					// 100% it is 200 px, reaching from the left red marker at x 509 to the right
					// one at x 709.
					m_SpriteBatch.Draw( m_Pixel, 
						new Rectangle(510, 400, AssetManager.GetPercentLoaded() * 2, 9), new Rectangle(0,0,1,1),
						new Color(0, 128, 0), 0.0f, new Vector2(0,0), SpriteEffects.None, 1.0f );
					m_SpriteBatch.Draw( m_Pixel,
						new Rectangle(510, 409, AssetManager.GetPercentLoaded() * 2, 3), new Rectangle(0,0,1,1),
						new Color(0, 200, 0), 0.0f, new Vector2(0,0), SpriteEffects.None, 1.0f );

					m_SpriteBatch.Draw( m_Pixel,
						new Rectangle(509, 400, 3, 12), new Rectangle(0,0,1,1),
						Color.Red, 0.0f, new Vector2(0,0), SpriteEffects.None, 1.0f );
					m_SpriteBatch.Draw( m_Pixel,
						new Rectangle(709, 400, 3, 12), new Rectangle(0,0,1,1),
						Color.Red, 0.0f, new Vector2(0,0), SpriteEffects.None, 1.0f );

					m_SpriteBatch.DrawString( m_Fonts[0], AssetManager.GetPercentLoaded() + "%",
						new Vector2(580, 420),
						Color.Black, 0.0f, new Vector2(0,0), 0.5f * m_LoadingFontSize,
						SpriteEffects.None, 1.0f);
				}
			}
		}

		/// <summary>
		/// Needs an open sprite batch, like DrawSplash.
		/// </summary>
		public void DrawRectangle( Rectangle rectangle, Color colour, float depth )
		{
			m_SpriteBatch.Draw( m_Pixel, rectangle, new Rectangle( 0, 0, 1, 1 ), colour, 0.0f, new Vector2( 0, 0 ), 
				SpriteEffects.None, depth );
		}

		/// <summary>
		/// The count is the number of triangles, so the buffer needs at least three vertices per
		/// primitive.
		/// </summary>
		public void DrawTriangleList(VertexBuffer buffer, int primitives)
		{
			m_GraphicsDevice.SetVertexBuffer(buffer);
            m_GraphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, primitives);
		}

		public Sprite CreateSprite( string textureName )
		{
			// A null name, or a name not found among the loaded sheets, gives null and registers
			// nothing.
			if ( textureName != null )
            {
                SubTexture newTexture = GetSubTexture( textureName );
				Sprite newNode = null;
				if ( newTexture != null )
				{
					newNode = new Sprite(newTexture, new Vector2(0,0), 0.0f, 1.0f, 1.0f );
				}

                if (newNode != null)
				    m_NodeList.Add( newNode );

                return newNode;
            }

            return null;
		}

        public AnimatedSprite CreateAnimatedSprite( string[] textureName )
        {
            if ( textureName != null)
            {
                List<SubTexture> textures = new List<SubTexture>();
                foreach (string tex in textureName)
                {
                    // Unknown names are skipped; with no known frame at all there is no sprite.
                    SubTexture texture = GetSubTexture(tex);
                    if (texture != null)
                        textures.Add(texture);
                }
				
                AnimatedSprite newNode = textures.Count > 0 ? new AnimatedSprite(textures.ToArray(), new Vector2(0,0), 0.0f, 1.0f, 1.0f ) : null;
				if ( newNode != null )
				{
					m_NodeList.Add( newNode );
				}


				return newNode;
            }

            return null;
        }

		/// <summary>
		/// Removes the node only from the tracking list; Screen.Destroy calls the node's own
		/// Destroy separately.
		/// </summary>
		public void DestroyNode( IDrawableNode node )
		{
			if ( node != null )
			{
				m_NodeList.Remove( node );
			}
		}

		public Text CreateText( string text )
		{
			Text newText = new Text( text, Vector2.Zero, 0.0f, 1.0f, 1.0f);
			m_NodeList.Add( newText );
			return newText;
		}

		public void LoadFont( string font )
		{
			// Fonts are indexed in load order, and DrawSplash uses index 0.
			m_Fonts.Add( AssetManager.ContentManager.Load<SpriteFont>( font ) );
		}

		public SpriteFont GetFont( int fontIndex )
		{
			// An index outside the loaded fonts throws ArgumentOutOfRangeException.
			return m_Fonts[fontIndex];
		}

		/// <summary>
		/// Reads the sprites of a sprite sheet from its XML file and adds them to the texture list
		/// </summary>
		/// <param name="texture">Name of the sprite sheet texture</param>
		/// <param name="file">Path of the XML file which describes the sprites</param>
        public void LoadSpriteSheet( string texture, string file)
        {
            try
            {
                SubTexture[] subs = TextureManager.getSpritesFromXML(texture, file, ref m_TextureData);
                foreach (SubTexture sub in subs)
                {
                    m_TextureList.Add(sub);
                }
            }
            catch(Exception e)
            {
                // A failing sheet is reported to Monitor and skipped, so loading of the remaining
                // sheets continues.
                Monitor.HandleException(e, e.Message );
            }
        }

        public void LoadSpriteSheets(string[] textures, string prefix)
        {
            foreach (string tex in textures)
            {
                // With prefix "Data/" and texture "ui", the file read is "Data/ui.xml".
                LoadSpriteSheet(tex, prefix + tex + ".xml");
            }
        }

		private SubTexture GetSubTexture( string name )
		{
			foreach ( SubTexture texture in m_TextureList )
			{
				if ( texture.Name == name )
				{
					return texture;
				}
			}

			return null;
		}

		public Texture2D GetPixelTexture()
		{
			return m_Pixel;
		}

		/// <summary>
		/// Returns the total number of nodes being drawn.
		/// </summary>
		/// <returns></returns>
		public int GetTotalNodes()
		{
			return m_NodeList.Count;
		}

		/// <summary>
		/// Gets the number of draws, the texture batch, and resets to 0.
		/// </summary>
		/// <returns>The number of draws.</returns>
		public int GetNumDraws()
		{
			// After 30 frames this returns 30, and a second call right after returns 0.
			int draws = m_Draws;
			m_Draws = 0;
			return draws;
		}

		public void SetDrawingImmediate( bool flag )
		{
			m_DrawingImmediate = flag;
		}

		BasicEffect basicEffect;
		public ModelNode Create3DModel( string mesh )
		{
			Model model = AssetManager.ContentManager.Load<Model>(mesh);
			return new ModelNode(model, m_GraphicsDevice);
		}

		public BoxNode CreateBoxNode( float width, float height, float depth)
		{
			return new BoxNode( width, height, depth, m_GraphicsDevice );
		}

		public Matrix GetProjectionMatrix()
        {
            return m_ProjectionMatrix;
        }
	}
}
