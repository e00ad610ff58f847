/*
 * Holds configuration read at startup and the runtime state shared across the program.
 */
using System;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;

namespace PelraVex
{
	internal static class AppConfig
	{
		/// <summary>
		/// Not readonly: LicenseTests points it at a local server.
		/// </summary>
		public static string Wu = ConfigurationManager.AppSettings["Wu"];

		public static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
	}

	internal static class AppState
	{
		public static Task InitTask;

		public static DateTime A17;

		public static bool A19;

		/// <summary>
		/// The latest time seen, in ticks, as set by ConfigInitializer.Gv.
		/// </summary>
		public static long A;
	}
}
