/*
 * Gives typed access to the ten bitmaps embedded under SiteManager.MainForm.Properties.Resources.
 */
using System.Drawing;
using System.Resources;

namespace SiteManager.MainForm.Properties
{
	internal class Resources
	{
		/// <summary>
		/// One ResourceManager is shared. Each property looks up its name on every read, so
		/// repeated reads can return separate objects. A missing name gives null, and a resource
		/// that is not a Bitmap makes the cast throw.
		/// </summary>
		private static readonly ResourceManager resourceMan = new ResourceManager("SiteManager.MainForm.Properties.Resources", typeof(Resources).Assembly);

		internal static Bitmap install => (Bitmap)resourceMan.GetObject("install");

		internal static Bitmap dirmenu => (Bitmap)resourceMan.GetObject("dirmenu");

		internal static Bitmap bak => (Bitmap)resourceMan.GetObject("bak");

		internal static Bitmap setting => (Bitmap)resourceMan.GetObject("setting");

		internal static Bitmap pro => (Bitmap)resourceMan.GetObject("pro");

		internal static Bitmap chrome => (Bitmap)resourceMan.GetObject("chrome");

		internal static Bitmap reg => (Bitmap)resourceMan.GetObject("reg");

		internal static Bitmap user => (Bitmap)resourceMan.GetObject("user");

		internal static Bitmap help => (Bitmap)resourceMan.GetObject("help");

		internal static Bitmap upgrade => (Bitmap)resourceMan.GetObject("upgrade");
	}
}
