/*
 * Keeps a lazily loaded, lock-guarded copy of the Setting table and writes settings straight
 * through to SQLite. It also appends timestamped entries to a daily log file and runs appcmd to
 * add an IIS site. Get fills the cache from every row on first use, and Set and Refresh drop it. A
 * change made to the table by other code is therefore seen only after one of those two calls.
 */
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
		/// <summary>
		/// Null means the cache is not loaded; Get fills it, and Set and Refresh clear it.
		/// </summary>
		private static Dictionary<string, string> cache;

		private static readonly object sync = new object();

		public static void Refresh()
		{
			lock (sync)
			{
				cache = null;
			}
		}

		public static string Get(string key)
		{
			lock (sync)
			{
				if (cache == null)
				{
					cache = new Dictionary<string, string>();
					using (SqliteConnection conn = DatabaseInitializer.Open())
					{
						SqliteCommand cmd = conn.CreateCommand();
						cmd.CommandText = "SELECT Key, Value FROM Setting";
						using (SqliteDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								cache[reader.GetString(0)] = reader.GetString(1);
							}
						}
					}
				}
				// A missing key gives null, and ConfigInitializer.Gv reads null as "never stored".
				cache.TryGetValue(key, out string value);
				return value;
			}
		}

		/// <summary>
		/// Writes the value through to the database; null removes the key.
		/// </summary>
		public static void Set(string key, string value)
		{
			lock (sync)
			{
				if (value == null)
				{
					DatabaseInitializer.Exec("DELETE FROM Setting WHERE Key = $0", key);
				}
				else
				{
					DatabaseInitializer.Exec("INSERT OR REPLACE INTO Setting VALUES($0, $1)", key, value);
				}
				// Dropping the whole cache, instead of editing one entry, keeps it identical to
				// the table, including keys deleted by a null value.
				cache = null;
			}
		}
	}

	internal static class Logger
	{
		private static readonly object sync = new object();

		public static void Log(object message, Exception ex)
		{
			lock (sync)
			{
				string dir = string.Format(AppStrings.Og, AppConfig.DataDir);
				Directory.CreateDirectory(dir);
				// There is one file per day, named from the yyyyMMdd pattern plus ".log". Each
				// entry starts with the time, and the exception text, when given, follows on its
				// own lines.
				File.AppendAllText(string.Format(AppStrings.Ow, dir, DateTime.Now.ToString("yyyyMMdd") + ".log"), string.Format("{0:HH:mm:ss} {1}{2}{3}", DateTime.Now, message, Environment.NewLine, (ex == null) ? "" : (ex + Environment.NewLine)));
			}
		}
	}

	internal static class AppCmd
	{
		internal static string FilePath => Environment.ExpandEnvironmentVariables(AppStrings.Ac);

		/// <summary>
		/// Creates an IIS site named after the folder, with the folder as its physical path.
		/// </summary>
		public static bool AddSite(string dir)
		{
			try
			{
				if (!File.Exists(FilePath))
				{
					return false;
				}
				using (Process process = Process.Start(new ProcessStartInfo(FilePath, string.Format(AppStrings.Ad, Path.GetFileName(dir), dir))
				{
					UseShellExecute = false
				}))
				{
					process.WaitForExit();
					// Only exit code 0 counts as success. A missing appcmd or any failure to start
					// it returns false rather than throwing.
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
