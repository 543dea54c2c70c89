/*
 * Static load queue: assets registered through PrepareAsset are loaded one at a time in
 * registration order. A caller can call LoadOneAsset once per frame and show GetPercentLoaded and
 * GetCurrentAssetName meanwhile, or call LoadAllAssets to drain the queue at once. Each asset is
 * dispatched on its Type to the graphics or audio manager, or to its own loader delegate.
 */
using System;
using System.Collections.Generic;
using ValmeLor.Audio;
using ValmeLor.Gfx;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;

namespace ValmeLor.Assets
{
    public class AssetManager
    {
        public static ContentManager ContentManager;
        private static readonly List<Asset> sm_AssetList = new List<Asset>();
        /// <summary>
        /// Index of the next asset to load; it is never reset, so assets added after loading
        /// finished are picked up by later calls, and a duplicate entry is processed twice.
        /// </summary>
        private static int sm_LoadedIndex;

        public static void PrepareAsset(Asset asset)
        {
            if (asset != null)
                sm_AssetList.Add(asset);
        }

        public static int GetPercentLoaded()
        {
            // Integer percentage, e.g. 4 queued and 1 loaded gives 100*1/4 = 25.
            return (100*sm_LoadedIndex)/sm_AssetList.Count;
        }

        public static bool HasLoaded()
        {
            return sm_LoadedIndex >= sm_AssetList.Count;
        }

        public static string GetCurrentAssetName()
        {
            if (sm_LoadedIndex < sm_AssetList.Count)
            {
                return sm_AssetList[sm_LoadedIndex].AssetName;
            }

            return "Load Complete";
        }

        public static bool LoadOneAsset()
        {
            // Returns true only when nothing was left to load; false means one asset was processed
            // on this call.
            if (HasLoaded())
            {
                return true;
            }

            var asset = sm_AssetList[sm_LoadedIndex];
            if (asset.Type == typeof (Texture2D))
            {
                // The atlas description is read from a path built from the asset name, e.g. "hero"
                // gives GraphicsXML\hero.xml.
                GraphicsManager.Manager.LoadSpriteSheet(asset.AssetName, "GraphicsXML\\" + asset.AssetName + ".xml");
            }
            else if (asset.Type == typeof (Model))
            {
            }
            else if (asset.Type == typeof (SpriteFont))
            {
                GraphicsManager.Manager.LoadFont(asset.AssetName);
            }
            else if (asset.Type == typeof (SoundEffect))
            {
                AudioManager.Manager.LoadSoundEffect(asset.AssetName);
            }
            else if (asset.Type == typeof (Song))
            {
                AudioManager.Manager.LoadSong(asset.AssetName);
            }
            else if (asset.Type == typeof (Delegate))
            {
                asset.Loader();
            }

            // Model assets and any unmatched Type still advance the index without loading
            // anything.
            sm_LoadedIndex++;
            return false;
        }

        public static bool LoadAllAssets()
        {
            // Each pass loads one asset, and the loop ends when LoadOneAsset reports that the
            // queue is finished.
            while (!LoadOneAsset())
            {
            }

            return true;
        }
    }
}
