/*
 * Drives the real program. Its entry point runs on an STA thread with a pending upgrader placed
 * beside it, and the main window's page switching and resizing are checked. It also tests small
 * helpers, recycle-bin deletion, settings initialisation and the appcmd site command. Private form
 * fields are read by reflection, and every UI action runs through Invoke on the form's own thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PelraVex;
using PelraVex.Common;
using PelraVex.Handle;
using SiteManager.MainForm;
using ValmeRel;
using Xunit;

public class StartTests
{
    /// <summary>
    /// The trailing slash is trimmed so that templates like "{0}\\PelraVex.Upgrade.exe" form one
    /// separator.
    /// </summary>
    private static readonly string Root = ObjectExt.TrimEndSlash(AppDomain.CurrentDomain.BaseDirectory);

    private static T Field<T>(object form, string name)
    {
        // Reads a non-public instance field by name. A wrong name makes GetField return null, and
        // GetValue then throws.
        return (T)form.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
    }

    [Fact]
    public void MainSwapsThePendingUpgraderAndTheWindowSwitchesAndResizesPages()
    {
        string upgrader = string.Format(AppStrings.Qf, Root);
        // The pending copy is the current upgrader plus one byte. After startup the upgrader must
        // equal it byte for byte, which shows the swap happened.
        byte[] pending = File.ReadAllBytes(upgrader).Concat(new byte[1] { 1 }).ToArray();
        File.WriteAllBytes(string.Format(AppStrings.Vs, Root), pending);
        Thread ui = new Thread(delegate ()
        {
            typeof(MainWindow).Assembly.EntryPoint.Invoke(null, new object[1] { new string[0] });
        });
        // WinForms needs an STA thread. Marking it as a background thread means a window that
        // never closes cannot keep the test process alive.
        ui.SetApartmentState(ApartmentState.STA);
        ui.IsBackground = true;
        ui.Start();
        Form form = null;
        // Waits up to 300 × 100 ms, which is 30 s, for the main window to appear.
        for (int i = 0; i < 300 && form == null; i++)
        {
            Thread.Sleep(100);
            form = Application.OpenForms.OfType<MainWindow>().FirstOrDefault();
        }
        Control first = null, page = null;
        int grown = 0;
        form.Invoke((Action)delegate
        {
            // The panel must hold exactly one page. Clicking the install menu item must replace
            // and dispose it, and the new page must widen by exactly the 100 pixels the form
            // gains.
            first = Field<Panel>(form, "pl2").Controls.Cast<Control>().Single();
            Field<ToolStripMenuItem>(form, "TsmInstall").PerformClick();
            page = Field<Panel>(form, "pl2").Controls.Cast<Control>().Single();
            int width = page.Width;
            form.Width += 100;
            grown = page.Width - width;
            // Closing the form ends the message loop, so a Join within 10 s shows the entry point
            // returned.
            form.Close();
        });
        Assert.True(ui.Join(10000));
        Assert.IsType<InstallPage>(page);
        Assert.True(first.IsDisposed);
        Assert.Equal(100, grown);
        Assert.False(File.Exists(string.Format(AppStrings.Vs, Root)));
        Assert.Equal(pending, File.ReadAllBytes(upgrader));
        // Startup must also have created the Backup and Log folders under Data.
        Assert.True(Directory.Exists(string.Format(UrlTemplates.Km, AppConfig.DataDir)));
        Assert.True(Directory.Exists(string.Format(AppStrings.Og, AppConfig.DataDir)));
    }

    [Fact]
    public void HelpersTrimCompareAndFindNoWindowsFolder()
    {
        Assert.Equal("C:\\site", ObjectExt.TrimEndSlash("C:\\site\\/"));
        Assert.True(ObjectExt.IsEquals("-SITE", "-site"));
        Assert.False(ObjectExt.IsEquals(null, null));
        // Both helpers return an empty string here, where no Windows folder is found.
        Assert.Equal("", EnvironmentHelper.GetWindowsDir());
        Assert.Equal("", EnvironmentHelper.GetSystemDir());
    }

    [Fact]
    public void RecycleBinDeleteIsFalseWhileAFileCannotBeRemoved()
    {
        string dir = Temp.NewDir();
        string plain = Path.Combine(dir, "a"), locked = Path.Combine(dir, "b"), missing = Path.Combine(dir, "c");
        File.WriteAllText(plain, "");
        File.WriteAllText(locked, "");
        // chattr +i makes the file immutable. The plain file is tried first, and the locked file
        // then fails, so the call returns false with that file still present.
        Process.Start("chattr", "+i " + locked).WaitForExit();
        try
        {
            Assert.False(FileHelper.DeleteFilesToRecycleBin(new string[3] { plain, locked, missing }));
            Assert.True(File.Exists(locked));
        }
        finally
        {
            Process.Start("chattr", "-i " + locked).WaitForExit();
        }
        // With the attribute cleared, the locked file goes and the missing one is skipped. An
        // empty folder shows the plain file was removed by the first call.
        Assert.True(FileHelper.DeleteFilesToRecycleBin(new string[2] { locked, missing }));
        Assert.Empty(Directory.GetFiles(dir));
    }

    [Fact]
    public void InitialisationKeepsTheDataAndTheCacheRereadsAfterRefresh()
    {
        DatabaseInitializer.Init();
        Cuy.Set("T", "1");
        // A second Init keeps existing rows, since the tables use IF NOT EXISTS and the defaults
        // use OR IGNORE.
        DatabaseInitializer.Init();
        Assert.Equal("1", Cuy.Get("T"));
        // An update made behind the cache stays unseen until Refresh drops the cache.
        DatabaseInitializer.Exec("UPDATE Setting SET Value = $0 WHERE Key = $1", "2", "T");
        Assert.Equal("1", Cuy.Get("T"));
        Cuy.Refresh();
        Assert.Equal("2", Cuy.Get("T"));
        Assert.Equal("1", Cuy.Get("BackupB"));
        // Deleting a file name that is not in the table affects 0 rows.
        Assert.Equal(0, DatabaseInitializer.Exec("DELETE FROM Backup WHERE File = $0", "none"));
        Cuy.Set("T", null);
    }

    [Fact]
    public void SiteCommandAddsTheFolderOnceThroughAppcmd()
    {
        string windir = Temp.NewDir(), site = Temp.NewDir();
        string inetsrv = Directory.CreateDirectory(Path.Combine(windir, "System32", "inetsrv")).FullName;
        string stubs = Root;
        // Walks up the parent folders from the base directory to the one that holds a stubs
        // folder.
        while (!Directory.Exists(Path.Combine(stubs, "stubs")))
        {
            stubs = Path.GetDirectoryName(stubs);
        }
        File.Copy(Path.Combine(stubs, "stubs", "windows", "System32", "inetsrv", "appcmd.exe"), Path.Combine(inetsrv, "appcmd.exe"));
        // Pointing windir at the temporary folder makes AppCmd.FilePath resolve to the copied
        // appcmd.exe, because the variable is expanded on each read.
        Environment.SetEnvironmentVariable("windir", windir);
        try
        {
            Assert.True(AppCmd.AddSite(site));
            // sites.txt must record the site name (the folder's last segment) and its path,
            // separated by a tab.
            Assert.Equal(Path.GetFileName(site) + "\t" + site, File.ReadAllText(Path.Combine(inetsrv, "sites.txt")).Trim());
            // Adding the same site a second time must fail with a non-zero exit code.
            Assert.False(AppCmd.AddSite(site));
        }
        finally
        {
            Environment.SetEnvironmentVariable("windir", null);
        }
        // Once windir is cleared, %windir% no longer leads to the temporary folder. No appcmd.exe
        // is found there, so AddSite returns false.
        Assert.False(AppCmd.AddSite(site));
    }
}
