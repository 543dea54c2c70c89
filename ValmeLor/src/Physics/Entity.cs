/*
 * Abstract base for game objects that pair a Box2D body with a sprite. Subclasses supply per-frame
 * update, teardown, and reactions when a collision begins or ends; position is read from the
 * physics body.
 */
using System;
using ValmeLor.Physics;
using ValmeLor.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;
using Box2D.XNA;

namespace ValmeLor.Physics
{
	public abstract class Entity
	{
		public Int32 id;
		protected Boolean m_Alive = true;
		protected String m_EntityName = "";
		
		protected Sprite m_Sprite;
		protected Body m_physBody;

		public Body GetBody()
		{
			return m_physBody;
		}

		public Sprite GetSprite()
		{
			return m_Sprite;
		}

		public Boolean IsAlive()
		{
			return m_Alive;
		}

		public abstract void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB);

		public abstract void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB);

		public Vector2 GetPosition()
		{
			// Requires a subclass to have set m_physBody; otherwise this throws.
			return m_physBody.Position;
		}

		public abstract void Update(float dTime);

		public abstract void Destroy();
	}
}
