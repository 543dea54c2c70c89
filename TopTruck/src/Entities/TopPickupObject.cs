/*
 * Makes a collectible pickup in the truck world: a scaled pickup sprite, a dimmed spinning shine
 * sprite at the same spot, and a small rectangular physics body. When a TopTruckObject collides
 * with it while m_Alive is set, the collision handler changes the parent world's score by
 * m_ScoreMod, hides both sprites, deactivates the body and plays a sound. Reset reverses this so
 * the same object can be reused, and Update only spins the shine.
 */
using Microsoft.Xna.Framework;

using Box2D.XNA;
using ValmeLor.Physics;
using ValmeLor.Gfx;
using ValmeLor.Audio;

namespace TopTruck.Entities
{
    class TopPickupObject : Entity
    {
        // -----------------------------------------------------------------
        //Member variables...
        // -----------------------------------------------------------------
        private TruckWorld m_Parent;
        private int m_ScoreMod;
        private Sprite m_SpriteShine;
        private bool m_Alive = true;

        // -----------------------------------------------------------------
        //The constructor builds the pickup sprite, its shine and its body...
        // -----------------------------------------------------------------
        public TopPickupObject(int x, int y, string sprite, float zDepth, int scoreMod, TruckWorld parentWorld)
        {
            // Shifts the given point before anything uses it, so the sprites and the body share
            // the shifted position; for example (100, 50) becomes (110, 40).
            x += 10; y -= 10;

            m_Parent = parentWorld;
            m_ScoreMod = scoreMod;

            //Pickup sprite...
            m_Sprite = GraphicsManager.Manager.CreateSprite(sprite);
            if (m_Sprite != null)
            {
                m_Sprite.m_Scale = 0.75f * PhysWorld.m_Scale;
                m_Sprite.m_LayerDepth = zDepth;
                // Sprite positions are multiplied by PhysWorld.m_Scale, while the body below gets
                // the unscaled shifted coordinates; with (110, 40) the sprite sits at (110, 40) *
                // PhysWorld.m_Scale.
                m_Sprite.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;

                if (parentWorld.m_ScreenNodeList != null)
                    parentWorld.m_ScreenNodeList.Add(m_Sprite);
            }

            //Shine sprite...
            m_SpriteShine = GraphicsManager.Manager.CreateSprite("pickupBorder");
            if (m_SpriteShine != null)
            {
                m_SpriteShine.m_Scale = 0.4f * PhysWorld.m_Scale;
                // Grey with alpha 150, so the shine is drawn dimmed and partly transparent.
                m_SpriteShine.m_Color = new Color(150, 150, 150, 150);
                m_SpriteShine.m_LayerDepth = zDepth;
                m_SpriteShine.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;
                m_SpriteShine.SpriteCamera = parentWorld.GetCamera();

                if (parentWorld.m_ScreenNodeList != null)
                    parentWorld.m_ScreenNodeList.Add(m_SpriteShine);
            }

            // A 1.5 by 1.5 rectangle at the shifted point; unlike the sprites, the body is used
            // without null checks in CollidedWith and Reset.
            m_physBody = parentWorld.ConstructRectangleBody(x, y, 1.5f, 1.5f, 0f, 0f, 0f, 0f, true);
            m_physBody.SetUserData(this);
        }

        // -----------------------------------------------------------------
        //Calls made when the collisions happen...
        // -----------------------------------------------------------------
        public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
            // m_Alive makes the pickup count once: any further contacts are ignored until Reset
            // sets it back.
            if (m_Alive)
            {
                //What?
                if (entity is TopTruckObject)
                {
                    //Hit it!
                    m_Alive = false;

                    if (m_Sprite != null)
                    {
                        // The score change, hiding and sound happen only when the pickup sprite
                        // exists, but m_Alive is already cleared in either case.
                        m_Parent.AdjustScore(m_ScoreMod);

                        m_Sprite.SetVisible(false);
                        m_SpriteShine.SetVisible(false);
                        m_physBody.SetActive(false);

                        //Sound
                        if (m_ScoreMod == -1)
                            AudioManager.Manager.PlaySoundEffect("sfx/pickupBad");
                        else
                            AudioManager.Manager.PlaySoundEffect("sfx/pickup");
                    }
                }
            }
        }
        public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }

        //Respawn ourselves!
        public void Reset()
        {
            if (m_Sprite != null)
            {
                m_Sprite.SetVisible(true);
            }

            if (m_SpriteShine != null)
            {
                m_SpriteShine.SetVisible(true);
            }

            // Turns the body back on after the collision handler switched it off.
            m_physBody.SetActive(true);
            m_Alive = true;
        }

        // -----------------------------------------------------------------
        //Per update config.
        // -----------------------------------------------------------------
        public override void Update(float dTime)
        {
            // Spins the shine by a fixed 0.05 on each call, regardless of dTime.
            m_SpriteShine.m_Rotation += 0.05f;
        }

        public override void Destroy()
        {
        }
    }
}
