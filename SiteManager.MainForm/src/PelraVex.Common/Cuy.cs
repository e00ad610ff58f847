using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Data.Sqlite;
using PelraVex.Handle;

namespace PelraVex.Common
{
	/// <summary>
	/// The in-memory cache of the Setting table.
	/// </summary>
	internal static class Cuy
	{
		private static Dictionary<string, string> a;

		private static readonly object b = new object();

		public static void Rf()
		{
			lock (b)
			{
				a = null;
			}
		}

		public static string Get(string key)
		{
			lock (b)
			{
				if (a == null)
				{
					a = new Dictionary<string, string>();
					using (SqliteConnection conn = DatabaseInitializer.Open())
					{
						SqliteCommand cmd = conn.CreateCommand();
						cmd.CommandText = "SELECT Key, Value FROM Setting";
						using (SqliteDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								a[reader.GetString(0)] = reader.GetString(1);
							}
						}
					}
				}
				a.TryGetValue(key, out string value);
				return value;
			}
		}

		/// <summary>
		/// Writes the value through to the database; null removes the key.
		/// </summary>
		public static void Set(string key, string value)
		{
			lock (b)
			{
				if (value == null)
				{
					DatabaseInitializer.Exec("DELETE FROM Setting WHERE Key = $0", key);
				}
				else
				{
					DatabaseInitializer.Exec("INSERT OR REPLACE INTO Setting VALUES($0, $1)", key, value);
				}
				a = null;
			}
		}
	}

	internal static class Logger
	{
		private static readonly object a = new object();

		public static void Log(object message, Exception ex)
		{
			lock (a)
			{
				string dir = string.Format(AppStrings.Og, AppConfig.Rt);
				Directory.CreateDirectory(dir);
				File.AppendAllText(string.Format(AppStrings.Ow, dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), string.Format("{0:HH:mm:ss} {1}{2}{3}", DateTime.Now, message, Environment.NewLine, (ex == null) ? "" : (ex + Environment.NewLine)));
			}
		}
	}

	internal static class Gwu
	{
		internal static string Ap => Environment.ExpandEnvironmentVariables(AppStrings.Ac);

		/// <summary>
		/// Creates an IIS site named after the folder, with the folder as its physical path.
		/// </summary>
		public static bool A(string dir)
		{
			try
			{
				if (!File.Exists(Ap))
				{
					return false;
				}
				using (Process process = Process.Start(new ProcessStartInfo(Ap, string.Format(AppStrings.Ad, Path.GetFileName(dir), dir))
				{
					UseShellExecute = false
				}))
				{
					process.WaitForExit();
					return process.ExitCode == 0;
				}
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
