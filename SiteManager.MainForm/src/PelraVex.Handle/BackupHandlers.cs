/*
 * Reads the two backup flags, deletes old rows from the Backup table, and runs cleanup rules in an
 * endless timed loop.
 */
using System;
using System.Threading.Tasks;
using PelraVex.Common;
using PelraVex.Model;

namespace PelraVex.Handle
{
	internal class BackupSettingsStore
	{
		public (bool AtStart, bool OnClose) Get()
		{
			// Only the exact text "1" counts as on, so a missing key reads as false.
			return (Cuy.Get("BackupA") == "1", Cuy.Get("BackupB") == "1");
		}
	}

	internal static class BackupMetadata
	{
		public static int DeleteOlderThan(int days)
		{
			// Returns the number of rows deleted; with days = 30, every row whose Time is more
			// than 30 days before now is removed.
			return DatabaseInitializer.Exec("DELETE FROM Backup WHERE Time < $0", DateTime.Now.AddDays(-days).Ticks);
		}
	}

	internal static class CleanupScheduler
	{
		public static Task StartAsync(CleanupSchedule schedule)
		{
			return Task.Run(async delegate
			{
				await Task.Delay(schedule.DueTime);
				// The loop never ends. An exception thrown by a rule is logged, and the next round
				// still runs after Period.
				while (true)
				{
					try
					{
						schedule.CleanList.ForEach(p => p.Run());
					}
					catch (Exception ex)
					{
						Logger.Log(ex.Message, ex);
					}
					await Task.Delay(schedule.Period);
				}
			});
		}
	}
}
