using System;
using Microsoft.Phone.Tasks;

namespace ValmeLor
{
	public static class WebBrowser
	{
		/// <summary>
		/// Opens the page in the phone's web browser.
		/// </summary>
		public static void OpenWebPage( string url )
		{
			var task = new WebBrowserTask();
			task.Uri = new Uri( url );
			task.Show();
		}
	}
}
