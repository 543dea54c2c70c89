using System;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework;

namespace ValmeLor.Utility
{
	public static class FileHandler
	{
		/// <summary>
		/// Opens an XML file shipped beside the game. Either slash may separate the folders. Returns
		/// null when the file can't be read.
		/// </summary>
		public static XmlReader loadXmlFile( string path )
		{
			try
			{
				Stream stream = TitleContainer.OpenStream( path.Replace( '\\', '/' ) );
				return XmlReader.Create( stream, new XmlReaderSettings { CloseInput = true } );
			}
			catch ( Exception )
			{
				return null;
			}
		}
	}
}
