/*
 * Builds a sliding truck picker for 16 trucks. For each truck it reads an unlock flag from storage
 * and builds a body sprite with two wheels and two rims parented to it. Locked trucks are greyed
 * out and carry a label telling where to find them. The bodies go to a SlideSelector, which starts
 * on the index saved under "truckSelection" and calls TruckSelected when the player picks a truck.
 * Only unlocked picks are saved and close the screen. Truck 0 is always marked unlocked and
 * written back, so a valid choice exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Graphics;
using ValmeLor.Gfx;
using ValmeLor;
using ValmeLor.Gfx.Menu;
using Microsoft.Xna.Framework;
using ValmeLor.Storage;

namespace TopTruck.Screens
{
    internal class ScreenTruckSelect : Screen
    {
        SlideSelector m_Selector;
        /// <summary>
        /// One entry per truck index; 1 means unlocked, and any other value means locked.
        /// </summary>
        int[] m_TrucksUnlocked = new int[16];
        public ScreenTruckSelect()
        {
            Sprite back = GraphicsManager.Manager.CreateSprite("back_levelselect_hd");
            back.m_LayerDepth = 0.0f;
            back.m_Scale = 0.75f;
            back.m_ScaleWH = new Vector2(1.15f,1.0f);
            back.m_Position = new Vector2(400.0f, 240.0f);
            m_Nodes.Add(back);

            Sprite window = GraphicsManager.Manager.CreateSprite("truckSelectWindow");
            window.m_LayerDepth = 0.1f;
            window.m_Scale = 0.8f;
            window.m_Position = new Vector2(400.0f, 240.0f);
            m_Nodes.Add(window);
            
            SpriteButton btnBack = new SpriteButton("btn_back_hd", new Vector2(100.0f, 420.0f),Return);
            m_Menu.AddButton(btnBack);

            List<Sprite> trucks = new List<Sprite>();

            // Names use two-digit numbers: i = 7 gives "07" and i = 12 gives "12", so keys run
            // from "truck00" to "truck15".
            for (int i = 0; i < 16; ++i)
            {
                string number;
                if (i >= 10)
                {
                    number = i.ToString();   
                }
                else
                {
                    number = "0" + i;  
                }

                m_TrucksUnlocked[i] = StorageManager.GetData("truck" + number);

                // Truck 0 is forced unlocked and persisted, so the fallback selection of 0 is
                // always pickable.
                if (i == 0)
                {
                    m_TrucksUnlocked[i] = 1;
                    StorageManager.StoreData("truck" + number, 1);
                }

                Sprite truck = GraphicsManager.Manager.CreateSprite("truckBody" + number);
                truck.m_LayerDepth = 0.3f;
                truck.m_Scale = 0.5f;

                trucks.Add(truck);

                Sprite wheel = GraphicsManager.Manager.CreateSprite("wheel" + number);
                wheel.m_LayerDepth = 0.4f;
                wheel.m_Scale = 0.5f;
                // Wheels, rims and the lock label are parented to the body so they move with it;
                // their positions are offsets from the body.
                wheel.m_ParentNode = truck;
                m_Nodes.Add(wheel);

                Sprite wheel2 = GraphicsManager.Manager.CreateSprite("wheel" + number);
                wheel2.m_LayerDepth = 0.4f;
                wheel2.m_Scale = 0.5f;
                wheel2.m_ParentNode = truck;
                m_Nodes.Add(wheel2);

                Sprite rim = GraphicsManager.Manager.CreateSprite("wheelRim" + number);

                // When a truck has no rim sprite, both rims fall back to "wheelRim00". number is
                // overwritten here, but the body and wheels were already created, so only the rims
                // use the fallback.
                if (rim == null)
                {
                    number = "00";
                    rim = GraphicsManager.Manager.CreateSprite("wheelRim" + number);
                }

                rim.m_LayerDepth = 0.41f;
                rim.m_Scale = 0.5f;
                rim.m_ParentNode = truck;
                m_Nodes.Add(rim);

                Sprite rim2 = GraphicsManager.Manager.CreateSprite("wheelRim" + number);
                rim2.m_LayerDepth = 0.41f;
                rim2.m_Scale = 0.5f;
                rim2.m_ParentNode = truck;
                m_Nodes.Add(rim2);

                if (m_TrucksUnlocked[i] != 1)
                {
                    // Every part of a locked truck gets the same 100,100,100 tint, so the whole
                    // truck looks dimmed.
                    truck.m_Color = new Color(100, 100, 100, 255);
                    wheel.m_Color = new Color(100, 100, 100, 255);
                    wheel2.m_Color = new Color(100, 100, 100, 255);
                    rim.m_Color = new Color(100, 100, 100, 255);
                    rim2.m_Color = new Color(100, 100, 100, 255);

                    Text lockedText = GraphicsManager.Manager.CreateText("Find in level " + GetLevelForTruck(i));
                    lockedText.m_LayerDepth = 0.41f;
                    lockedText.m_Scale = 0.5f;
                    lockedText.m_OutlineDetail = 2;
                    lockedText.m_ParentNode = truck;
                    // The lock label sits 100 above the body's centre.
                    lockedText.m_Position = new Vector2(0.0f, -100.0f);
                    m_Nodes.Add(lockedText);
                }

                // Called last because it needs all four wheel and rim sprites.
                AdjustWheelPositions(i, wheel, wheel2, rim, rim2);
            }

            // The bodies are added to m_Nodes after all the wheels, rims and labels.
            m_Nodes.AddRange(trucks.ToArray());

            // Bodies are passed in index order, so the selector's index equals the truck index
            // used by m_TrucksUnlocked and TruckSelected.
            m_Selector = new SlideSelector(trucks.ToArray(), TruckSelected, 400, 240, 400, 0.003f, 0.6f);
            m_Selector.CollisionRectangleExpand = 150;
            m_Menu.AddSliderSelection(m_Selector);

            int storedTruck = StorageManager.GetData("truckSelection");

            // A stored value outside 0 to 15, including a negative one, falls back to truck 0.
            if (storedTruck < 0 || storedTruck >= trucks.Count)
            {
                storedTruck = 0;
                
            }

            m_Selector.SetSelection(storedTruck);
        }

        /// <summary>
        /// Maps a truck index to the text appended to its lock label. Trucks 14 and 15 share
        /// "3-12". Index 0 and anything outside 1 to 15 give "???", which never appears for truck 0
        /// because it is always unlocked.
        /// </summary>
        string GetLevelForTruck(int truck)
        {
            switch (truck)
            {
                case 1:
                    return "1-3";
                case 2:
                    return "2-2";
                case 3:
                    return "1-6";
                case 4:
                    return "1-12";
                case 5:
                    return "2-7";
                case 6:
                    return "2-8";
                case 7:
                    return "2-12";
                case 8:
                    return "3-2";
                case 9:
                    return "1-9";
                case 10:
                    return "2-11";
                case 11:
                    return "3-5";
                case 12:
                    return "3-9";
                case 13:
                    return "3-11";
                case 14:
                    return "3-12";
                case 15:
                    return "3-12";

                default:
                    return "???";

            }
        }

        public override bool Update(float dTime)
        {

            // Only the menu is updated, and it drives both the selector and the back button.
            if (m_Menu != null)
            {
                m_Menu.Update(dTime);
            }

            return true;
        }

        /// <summary>
        /// Called by the selector with the chosen index. A locked truck is ignored: nothing is
        /// saved and the screen stays open.
        /// </summary>
        public void TruckSelected(int truck)
        {
            if (m_TrucksUnlocked[truck] == 1)
            {
                StorageManager.StoreData("truckSelection", truck);
                // The choice is written to storage straight away, before the screen closes.
                StorageManager.SaveDataToStorage();

                Return();
            }
        }

        public override void OnRegistered()
        {
            
        }

        public override void OnUnRegistered()
        {
            
        }


        public override bool OnPreDraw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            return true;
        }

        public override bool OnPostDraw(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            return true;
        }

        public override void OnBackButtonPress()
        {
            // Leaves without changing the stored selection.
            Return();
        }

        public override bool NodeListRequest(out List<IDrawableNode> nodes)
        {
            nodes = null;
            return false;
        }

        public override void Return()
        {
            ReturnScreen();
        }


        /// <summary>
        /// Sets both wheel positions, and each rim shares its wheel's position. The bases are
        /// (50,40) and (-55,40) plus a per-truck shift, so truck 1 adds (20,20) and gets (70,60)
        /// and (-35,60).
        /// </summary>
        void AdjustWheelPositions(int truck,Sprite wheelA, Sprite wheelB, Sprite rimA, Sprite rimB)
        {
            switch (truck)
            {
                case 1:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    break;
                // Trucks 3 and 4 move only the rear pair, 10 to the right, to (-45,40).
                case 3:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(0.0f, 0.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(0.0f, 0.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    break;
                case 4:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(0.0f, 0.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(0.0f, 0.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    break;
                // Trucks 10 and 12 add (10,20), giving (60,60) and (-45,60).
                case 10:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    break;
                case 11:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    break;
                case 12:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 20.0f);
                    break;
                case 14:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(20.0f, 20.0f);
                    break;
                // Truck 15 moves both pairs 10 right, to (60,40) and (-45,40).
                case 15:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f) + new Vector2(10.0f, 0.0f);
                    break;
                // Covers trucks 0, 2, 5 to 9 and 13, which use the base positions unshifted.
                default:
                    wheelA.m_Position = new Vector2(50.0f, 40.0f);
                    wheelB.m_Position = new Vector2(-55.0f, 40.0f);
                    rimA.m_Position = new Vector2(50.0f, 40.0f);
                    rimB.m_Position = new Vector2(-55.0f, 40.0f);
                    break;
            }
        }
    }
}
