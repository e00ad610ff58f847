using System;
using PelraVex.Common;
using PelraVex.Model;

namespace PelraVex.Handle
{
	internal static class ConfigInitializer
	{
		/// <summary>
		/// Reads the licence and trial values into AppState. The first run is stored once, and the
		/// latest time seen is stored and never goes back.
		/// </summary>
		public static void Gv()
		{
			DateTime now = DateTime.Now;
			if (Cuy.Get("FirstRun") == null)
			{
				Cuy.Set("FirstRun", now.Ticks.ToString());
			}
			AppState.A = Math.Max(now.Ticks, long.Parse(Cuy.Get("LastTime") ?? "0"));
			Cuy.Set("LastTime", AppState.A.ToString());
			AppState.A19 = !string.IsNullOrEmpty(Cuy.Get("Code"));
			LicenseInfo.D = AppState.A19 ? new DateTime(long.Parse(Cuy.Get("Expiry"))) : DateTime.MinValue;
			AppState.A17 = AppState.A19 ? LicenseInfo.D : new DateTime(long.Parse(Cuy.Get("FirstRun"))).AddDays(30.0);
		}
	}

	internal static class StartupChecker
	{
		public static void CheckAppCmd()
		{
			if (!System.IO.File.Exists(AppCmd.FilePath))
			{
				Logger.Log(string.Format(AppStrings.Jc, AppCmd.FilePath), null);
			}
		}
	}
}
