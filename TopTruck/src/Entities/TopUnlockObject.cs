/*
 * Places a stationary unlockable truck in the world: its body, two wheels and two rims are shown
 * as sprites, and a physics body marks where it sits. The constructor builds the body sprite
 * first, because each wheel and rim uses it as parent node. It then sets wheel positions for the
 * given truck number and creates the physics body, tagged with this entity. The first collision of
 * any kind hides everything, disables the body, saves the unlock and opens the unlock screen on
 * top of the world's screen.
 */
using ValmeLor;
using ValmeLor.Audio;
using ValmeLor.Gfx;
using ValmeLor.Physics;
using ValmeLor.Storage;
using Box2D.XNA;
using Microsoft.Xna.Framework;
using TopTruck.Screens;

namespace TopTruck.Entities
{
    class TopUnlockObject : Entity
    {
        /// <summary>
        /// World that supplies the camera, the screen node list, the physics body and the screen
        /// used as parent for the unlock screen.
        /// </summary>
        TruckWorld m_Parent;
        Sprite m_RimA;
        Sprite m_RimB;
        Sprite m_WheelA;
        Sprite m_WheelB;
        /// <summary>
        /// Truck id as text, such as "10". It builds sprite names like "truckBody10" and the
        /// storage key "truck10", and it must parse as an int.
        /// </summary>
        string m_Truck;

        public TopUnlockObject(int x, int y, string truck, TruckWorld parentWorld)
        {
            m_Parent = parentWorld;
            m_Truck = truck;

            m_Sprite = GraphicsManager.Manager.CreateSprite("truckBody" + truck);
            if (m_Sprite != null)
            {
                // With the 1.45 scale set in Game1 this gives 0.29. The same factor scales the
                // spawn point, so x = 100 is drawn at 145.
                m_Sprite.m_Scale = 0.2f * PhysWorld.m_Scale;
                // Body 0.89, wheels 0.9 and rims 0.91 put the three parts on separate depths in
                // that order.
                m_Sprite.m_LayerDepth = 0.89f;
                m_Sprite.m_Position = new Vector2(x, y) * PhysWorld.m_Scale;
                m_Sprite.SpriteCamera = m_Parent.GetCamera();
                if (parentWorld.m_ScreenNodeList != null)
                {
                    parentWorld.m_ScreenNodeList.Add(m_Sprite);
                }
            }

            m_WheelA = CreatePart("wheel" + truck, 0.9f);
            parentWorld.m_ScreenNodeList.Add(m_WheelA);

            m_WheelB = CreatePart("wheel" + truck, 0.9f);
            parentWorld.m_ScreenNodeList.Add(m_WheelB);

            // Kept in a variable so that if the truck has no rim art, both rims fall back to the
            // "00" rim rather than only the first.
            string rimName = truck;
            m_RimA = GraphicsManager.Manager.CreateSprite("wheelRim" + rimName);
            if (m_RimA == null)
            {
                rimName = "00";
                m_RimA = GraphicsManager.Manager.CreateSprite("wheelRim" + rimName);
            }
            m_RimA.m_LayerDepth = 0.91f;
            m_RimA.m_Scale = 0.2f * PhysWorld.m_Scale;
            m_RimA.m_ParentNode = m_Sprite;
            m_RimA.SpriteCamera = m_Parent.GetCamera();
            parentWorld.m_ScreenNodeList.Add(m_RimA);

            m_RimB = CreatePart("wheelRim" + rimName, 0.91f);
            parentWorld.m_ScreenNodeList.Add(m_RimB);

            // int.Parse throws if the truck id is not numeric.
            AdjustWheelPositions(int.Parse(truck), m_Sprite, m_WheelA, m_WheelB, m_RimA, m_RimB);

            m_physBody = parentWorld.ConstructRectangleBody(x, y, 3f, 3f, 0f, 0f, 0f, 0f, true);
            // Lets contact handling find this entity from the Box2D body so that CollidedWith is
            // called.
            m_physBody.SetUserData(this);
        }

        Sprite CreatePart(string spriteName, float layerDepth)
        {
            Sprite part = GraphicsManager.Manager.CreateSprite(spriteName);
            part.m_LayerDepth = layerDepth;
            part.m_Scale = 0.2f * PhysWorld.m_Scale;
            part.m_ParentNode = m_Sprite;
            part.SpriteCamera = m_Parent.GetCamera();
            return part;
        }

        public override void CollidedWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
            // Disabling the body stops further contacts, so the unlock is stored and the screen is
            // opened once.
            m_physBody.SetActive(false);
            m_Sprite.SetVisible(false);
            m_WheelA.SetVisible(false);
            m_WheelB.SetVisible(false);
            m_RimA.SetVisible(false);
            m_RimB.SetVisible(false);

            // Value 1 under "truck" + id marks the truck unlocked. It is written to storage at
            // once so the unlock survives if the game exits.
            StorageManager.StoreData("truck" + m_Truck, 1);
            StorageManager.SaveDataToStorage();

            ScreenTruckUnlock unlockScreen = new ScreenTruckUnlock(m_Truck);
            unlockScreen.Parent = m_Parent.m_Screen;
            ScreenManager.Manager.RegisterScreen(unlockScreen);

            AudioManager.Manager.PlaySoundEffect("sfx/yeah_2");
        }

        public override void EndedCollisionWith(Entity entity, Fixture fixtureA, Fixture fixtureB)
        {
        }

        public override void Update(float dTime)
        {
        }

        public override void Destroy()
        {
        }

        /// <summary>
        /// The wheel and rim positions are fixed values per truck number. Example for truck 10:
        /// offset (10,20) gives a front wheel at (60,60)/2.5 = (24,24) and a back wheel at
        /// (-45,60)/2.5 = (-18,24). Unlisted trucks give (20,16) and (-22,16). Truck 1 also moves
        /// the body 10 left.
        /// </summary>
        private void AdjustWheelPositions(int truck, Sprite spTruck, Sprite spWheelA, Sprite spWheelB, Sprite spRimA, Sprite spRimB)
        {
            Vector2 offset;
            switch (truck)
            {
                case 1:
                    spTruck.m_Position = spTruck.m_Position + new Vector2(-10f, 0f);
                    offset = new Vector2(20f, 20f);
                    break;
                case 10:
                case 12:
                    offset = new Vector2(10f, 20f);
                    break;
                case 11:
                case 14:
                    offset = new Vector2(20f, 20f);
                    break;
                default:
                    offset = Vector2.Zero;
                    break;
            }

            Vector2 frontWheel = (new Vector2(50f, 40f) + offset) / 2.5f;
            Vector2 backWheel = (new Vector2(-55f, 40f) + offset) / 2.5f;

            spWheelA.m_Position = frontWheel;
            spWheelB.m_Position = backWheel;
            spRimA.m_Position = frontWheel;
            spRimB.m_Position = backWheel;
        }
    }
}
