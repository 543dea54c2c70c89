/*
 * Describes one queued asset by name and type; the loader constructor sets Type to Delegate, which
 * tells AssetManager to call Loader instead of loading content.
 */
using System;
using ValmeLor.Gfx;
using Microsoft.Xna.Framework.Graphics;

namespace ValmeLor.Assets
{
    public class Asset
    {
        public string AssetName;
        public AssetLoader Loader;
        public Type Type;

        public Asset(string asset, Type assetType)
        {
            AssetName = asset;
            Type = assetType;
        }

        public Asset(AssetLoader loader, string name)
        {
            AssetName = name;
            Loader = loader;
            Type = typeof (Delegate);
        }
    }
}
