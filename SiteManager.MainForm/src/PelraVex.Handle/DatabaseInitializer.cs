/*
 * Creates the data folder and the SQLite tables, opens connections to site.db under Data, and runs
 * parameterised statements. It also creates the Backup and Log folders.
 */
using System.IO;
using Microsoft.Data.Sqlite;

namespace PelraVex.Handle
{
	internal static class DatabaseInitializer
	{
		private static readonly string DataFile = Path.Combine(AppConfig.DataDir, "site.db");

		public static void Init()
		{
			Directory.CreateDirectory(AppConfig.DataDir);
			Exec("CREATE TABLE IF NOT EXISTS Setting(Key TEXT PRIMARY KEY, Value TEXT); CREATE TABLE IF NOT EXISTS Backup(Time INTEGER, File TEXT)");
			// INSERT OR IGNORE writes the two "1" defaults only for keys that are absent, so
			// running Init again keeps any stored flags. Both rows reuse the third argument as $2.
			Exec("INSERT OR IGNORE INTO Setting VALUES($0, $2), ($1, $2)", "BackupA", "BackupB", "1");
		}

		/// <summary>
		/// The connection is returned open, and the caller must dispose it.
		/// </summary>
		internal static SqliteConnection Open()
		{
			SqliteConnection conn = new SqliteConnection("Data Source=" + DataFile);
			conn.Open();
			return conn;
		}

		internal static int Exec(string sql, params object[] args)
		{
			using (SqliteConnection conn = Open())
			{
				SqliteCommand cmd = conn.CreateCommand();
				cmd.CommandText = sql;
				for (int i = 0; i < args.Length; i++)
				{
					// Arguments bind by position as $0, $1 and so on, so the SQL must refer to
					// them by index in that order.
					cmd.Parameters.AddWithValue("$" + i, args[i]);
				}
				return cmd.ExecuteNonQuery();
			}
		}
	}

	internal static class ResourceInitializer
	{
		public static void Init()
		{
			Directory.CreateDirectory(string.Format(UrlTemplates.Km, AppConfig.DataDir));
			Directory.CreateDirectory(string.Format(AppStrings.Og, AppConfig.DataDir));
		}
	}
}
