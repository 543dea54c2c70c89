using ValmeLor.Gfx;
using ValmeLor.Physics;
using Box2D.XNA;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace TopTruck.Entities
{
    /// <summary>
    /// Represents a game level object.
    /// </summary>
    class TopSpriteObject : Entity
    {
        #region CONSTRUCTOR, OVERRIDES

        /// <summary>
        /// Create a new level object.
        /// </summary>
        /// <param name="x">X position.</param>
        /// <param name="y">Y position.</param>
        /// <param name="sprite">The sprite - graphic.</param>
        /// <param name="rotation">The rotation.</param>
        /// <param name="zDepth">The z depth.</param>
        /// <param name="scaleX">The x scale.</param>
        /// <param name="parentWorld">The parent level.</param>
        public TopSpriteObject(int x, int y, string sprite, float rotation, float zDepth, int scaleX, TruckWorld parentWorld)
        {
            //Create the sprite using the specified parameters
            this.m_Sprite = GraphicsManager.Manager.CreateSprite(sprite);
            if (this.m_Sprite != null)
            {
                // zDepth is given on a 0-100 scale, and layer depth uses 0-1. For example, 50
                // becomes 0.5.
                this.m_Sprite.m_LayerDepth = zDepth / 100f;
                // Level coordinates are in physics units. Both position and sprite scale are
                // multiplied by PhysWorld.m_Scale.
                this.m_Sprite.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;
                this.m_Sprite.m_Rotation = rotation;
                // The origin is the bottom-left corner, so (x, y) marks the sprite's lower-left
                // point.
                this.m_Sprite.m_Origin = new Vector2(0f, m_Sprite.GetBounds().Height);
                //Set the left or right origin dependent upon the size
                if (scaleX == -1)
                {
                    // When flipped, the origin moves to the bottom-right corner, so the mirrored
                    // image still grows rightwards from (x, y).
                    this.m_Sprite.m_SpriteEffect = SpriteEffects.FlipHorizontally;
                    this.m_Sprite.m_Origin = new Vector2(m_Sprite.GetBounds().Width, m_Sprite.GetBounds().Height);
                }
                // Without a screen node list the sprite is created but never drawn.
                if (parentWorld.m_ScreenNodeList != null)
                {
                    parentWorld.m_ScreenNodeList.Add(this.m_Sprite);
                }
                this.m_Sprite.m_Scale = PhysWorld.m_Scale;
            }
        }

        /// <summary>
        /// Collided with handler.
        /// </summary>
        /// <param name="entity">The entity we collided with.</param>
        /// <param name="fixtureA">The first fixture involved in the collision.</param>
        /// <param name="fixtureB">The second fixture involved in the collision.</param>
        public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }


        /// <summary>
        /// Ended collision handler.
        /// </summary>
        /// <param name="entity">The entity that the contact has ended.</param>
        /// <param name="fixtureA">The first fixture involved in the collision.</param>
        /// <param name="fixtureB">The second fixture involved in the collision.</param>
        public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }


        /// <summary>
        /// Update handler.
        /// </summary>
        /// <param name="dTime">Delta time to accumulate.</param>
        public override void Update(float dTime)
        {
        }


        /// <summary>
        /// Destroy hander.
        /// </summary>
        public override void Destroy()
        {
        }

        #endregion
    }
}
