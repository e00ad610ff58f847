/*
 * Exercises backups against the real site.db. A backup file must hold the rows present at copy
 * time and be recorded in the Backup table. A plain file standing where the folder should be makes
 * the backup fail with a message. Cleanup rules remove only old files beyond the newest one kept,
 * metadata pruning cuts at thirty days, and the backup flags read back as stored. The tests undo
 * the database changes they make.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Data.Sqlite;
using PelraVex;
using PelraVex.Common;
using PelraVex.Handle;
using PelraVex.Model;
using Xunit;

public class BackupTests
{
    [Fact]
    public void BackupHoldsTheRowsAndIsRecordedAndAFileInPlaceOfTheFolderFails()
    {
        DatabaseInitializer.Init();
        // Set writes through, so the row is in site.db before the copy is taken.
        Cuy.Set("T", "kept");
        Assert.True(FormExtensions.BackupDatabase(string.Format(UrlTemplates.Km, AppConfig.DataDir), out string file, out string error), error);
        using (SqliteConnection conn = new SqliteConnection("Data Source=" + file))
        {
            conn.Open();
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = "SELECT Value FROM Setting WHERE Key = 'T'";
            Assert.Equal("kept", cmd.ExecuteScalar());
        }
        // Exactly one Backup row names the new file, and deleting it also cleans up after the
        // test.
        Assert.Equal(1, DatabaseInitializer.Exec("DELETE FROM Backup WHERE File = $0", file));
        Cuy.Set("T", null);
        // A plain file named Backup makes Directory.CreateDirectory throw, so BackupDatabase
        // returns false and reports the exception message.
        string blocker = Path.Combine(Temp.NewDir(), "Backup");
        File.WriteAllText(blocker, "");
        Assert.False(FormExtensions.BackupDatabase(blocker, out _, out error));
        Assert.NotEmpty(error);
    }

    [Fact]
    public void CleanupDeletesOnlyOldFilesAndKeepsTheNewest()
    {
        string mixed = Temp.NewDir(), old = Temp.NewDir();
        // Ages are in days, with a 30-day limit and the newest file kept. In mixed, "new" is kept
        // and "old1" and "old2" go. In old, "b" (35) is newest and kept, while "a" (40) is
        // deleted.
        foreach (var file in new[] { (mixed, "new", 0), (mixed, "old1", 40), (mixed, "old2", 35), (old, "a", 40), (old, "b", 35) })
        {
            string path = Path.Combine(file.Item1, file.Item2);
            File.WriteAllText(path, "");
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-file.Item3));
        }
        CleanupScheduler.StartAsync(new CleanupSchedule
        {
            CleanList = new List<CleanupRule>
            {
                new CleanupRule(TimeSpan.FromDays(30.0), 1, mixed),
                new CleanupRule(TimeSpan.FromDays(30.0), 1, old)
            },
            DueTime = TimeSpan.Zero,
            Period = TimeSpan.FromHours(1.0)
        });
        // Polls up to 50 times at 100 ms (5 s) for the first round on the background task. The
        // task is never awaited, because its loop does not end.
        for (int i = 0; i < 50 && Directory.GetFiles(old).Length > 1; i++)
        {
            Thread.Sleep(100);
        }
        Assert.Equal(new[] { "new" }, Directory.GetFiles(mixed).Select(Path.GetFileName));
        Assert.Equal(new[] { "b" }, Directory.GetFiles(old).Select(Path.GetFileName));
    }

    [Fact]
    public void MetadataCleanupDeletesOnlyRowsOlderThanThirtyDays()
    {
        DatabaseInitializer.Init();
        // The row at -31 days falls before the 30-day cut and the row at -29 days after it, so
        // exactly one row goes. The recent row is then removed by hand.
        DatabaseInitializer.Exec("INSERT INTO Backup VALUES($0, $1), ($2, $3)", DateTime.Now.AddDays(-31.0).Ticks, "old", DateTime.Now.AddDays(-29.0).Ticks, "recent");
        Assert.Equal(1, BackupMetadata.DeleteOlderThan(30));
        Assert.Equal(1, DatabaseInitializer.Exec("DELETE FROM Backup WHERE File = $0", "recent"));
    }

    [Fact]
    public void SettingsStoreReturnsTheFlagsAsStored()
    {
        DatabaseInitializer.Init();
        Cuy.Set("BackupA", "0");
        // BackupB keeps the "1" default from Init.
        Assert.Equal((false, true), new BackupSettingsStore().Get());
        Cuy.Set("BackupA", "1");
        Assert.Equal((true, true), new BackupSettingsStore().Get());
    }
}
