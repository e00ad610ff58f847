/*
 * Starts the desktop app by checking that the files named in AppStrings exist under the
 * executable's folder, then running initialization on a background task. When the first argument
 * matches Nx and AppCmd.AddSite succeeds, it waits for that task and exits without showing any
 * window. Otherwise it refreshes state, runs startup checks, swaps in a pending upgrader file,
 * attaches exception logging and shows MainWindow.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelraVex;
using PelraVex.Common;
using PelraVex.Handle;
using PelraVex.Model;

namespace SiteManager.MainForm
{
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			// Each Hc entry is formatted through Li, and the Me entries are added unchanged.
			List<string> checkFiles = (from p in AppStrings.Hc.Split('|')
				select string.Format(AppStrings.Li, p)).ToList();
			checkFiles.AddRange(AppStrings.Me.Split('|'));
			string rootDir = ValmeRel.ObjectExt.TrimEndSlash(AppDomain.CurrentDomain.BaseDirectory);
			foreach (string file in checkFiles)
			{
				if (File.Exists(string.Format(AppStrings.Ow, rootDir, file)))
				{
					continue;
				}
				// At the first missing file, it warns, opens AppConfig.Wu and stops before any
				// initialization.
				MessageBox.Show(string.Format(AppStrings.Jc, file), AppStrings.Jx, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly, false);
				Process.Start(AppConfig.Wu);
				return;
			}
			// InitTask is stored so later code can wait on it, and failures are only logged, so
			// the UI still starts.
			AppState.InitTask = Task.Run(delegate
			{
				try
				{
					DatabaseInitializer.Init();
					ResourceInitializer.Init();
					ConfigInitializer.Gv();
				}
				catch (Exception ex)
				{
					Logger.Log(AppStrings.Io, ex);
				}
			});
			// If the first argument matches Nx and AppCmd.AddSite succeeds, the process exits before
			// any UI.
			if (!(args == null || args.Length == 0) && ValmeRel.ObjectExt.IsEquals(args[0], AppStrings.Nx) && AppCmd.AddSite(Environment.CurrentDirectory))
			{
				// Mono aborts a worker still inside a class constructor at exit and crashes.
				AppState.InitTask.Wait();
				return;
			}
			Cuy.Refresh();
			StartupChecker.CheckAppCmd();
			string pendingUpgrader = string.Format(AppStrings.Vs, rootDir);
			if (File.Exists(pendingUpgrader))
			{
				string upgrader = string.Format(AppStrings.Qf, rootDir);
				// The upgrader is replaced only if deleting the old one succeeds; otherwise the
				// pending file stays in place.
				if (ValmeRel.FileHelper.DeleteFilesToRecycleBin(new string[1] { upgrader }))
				{
					File.Move(pendingUpgrader, upgrader);
				}
			}
			Application.ThreadException += delegate(object s, ThreadExceptionEventArgs e)
			{
				Logger.Log(e.Exception.Message, e.Exception);
			};
			AppDomain.CurrentDomain.UnhandledException += delegate(object s, UnhandledExceptionEventArgs e)
			{
				Logger.Log(e.ExceptionObject, null);
			};
			Application.Run(new MainWindow());
		}
	}
}
