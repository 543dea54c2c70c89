/*
 * Reads sprite-sheet atlas descriptions from XML and turns them into named SubTexture regions. For
 * each TextureAtlas element, it loads the texture named by the element's first attribute through
 * AssetManager.ContentManager and appends it to the caller's texture list. Each SubTexture element
 * after it becomes a rectangle on that texture. The array overload runs this for several sheets
 * and joins the results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValmeLor.Assets;
using ValmeLor.Utility;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace ValmeLor.Gfx
{
    public class TextureManager
    {
        public static SubTexture[] getSpritesFromXML(string spriteSheet, string xmlFile, ref List<Texture2D> textureList)
        {
            // Returns null when no ContentManager is set or the file cannot be loaded; the array
            // overload skips such sheets.
            if (AssetManager.ContentManager == null)
            {
                return null;
            }
            
            // The reader is disposed when the method returns.
            using var xml = FileHandler.loadXmlFile(xmlFile);
            if (xml == null)
            {
                return null;
            }

            Texture2D tex = null;
            var list = new LinkedList<SubTexture>();

            while(xml.Read())
            {
                switch (xml.NodeType)
                {
                    case System.Xml.XmlNodeType.Element:
                        if(xml.Name == "TextureAtlas")
                        {
                            try
                            {
                                // A failed load is swallowed and leaves tex as it was, so later
                                // SubTexture elements use the previously loaded atlas or are
                                // skipped if none loaded.
                                tex = AssetManager.ContentManager.Load<Texture2D>(xml.GetAttribute(0));

                                if(tex != null && textureList != null)
                                {
                                    textureList.Add(tex);
                                }
                            }
                            catch(Exception)
                            {
                            }
                        }

                        if(xml.Name == "SubTexture")
                        {
                            if(tex != null)
                            {
                                // Attributes are read by position as name, x, y, width and height;
                                // int.Parse throws on non-numeric text, and nothing here catches
                                // it.
                                list.AddLast(new SubTexture(xml.GetAttribute(0), new Rectangle(int.Parse(xml.GetAttribute(1)), 
                                                                                                int.Parse(xml.GetAttribute(2)),
                                                                                                int.Parse(xml.GetAttribute(3)),
                                                                                                int.Parse(xml.GetAttribute(4))), 
                                    tex));
                            }
                        }
                        break;
                }
            }
            return list.ToArray();
        }

        public static SubTexture[] getSpritesFromXML(string[] spritesheets, string xmlPrefix, ref List<Texture2D> textureList)
        {
            var list = new List<SubTexture>();
            foreach (var sheet in spritesheets)
            {
                var subTexs = getSpritesFromXML(sheet, xmlPrefix + sheet + ".xml", ref textureList);
                if (subTexs == null)
                {
                    continue;
                }
                foreach(var tex in subTexs)
                {
                    list.Add(tex);
                }
            }
            return list.ToArray();
        }
    }

    /// <summary>
    /// A named rectangle within a shared texture; ToString returns the name.
    /// </summary>
    public class SubTexture
    {
        public readonly Texture2D Texture;
        public Rectangle Dimensions = new Rectangle(0, 0, 0, 0);
        public readonly string Name = "";

        public SubTexture(string texName, Rectangle texDimensions, Texture2D texData)
        {
            this.Name = texName;
            this.Dimensions = texDimensions;
            this.Texture = texData;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
