/*
 * A one-bar upgrader window. Once the window is shown, Run works on a pool thread: it gets the
 * upgrade details, downloads the file to a temporary path, compares its hash with upgrade.Md5 and
 * unpacks it into Config.Root. Progress values are passed back to the bar through BeginInvoke and
 * capped at 100. When Run returns null, the program at Config.Root plus Sts.Sm is started. Any
 * other text, or an exception message, is shown instead, and the window closes in both cases.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PelraVex.Upgrade
{
    internal static class Program
    {
        /// <summary>
        /// Arguments: the current version, then the product site's base URLs.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            // args[0] must exist, or Main throws before any window appears; every later argument
            // becomes a domain.
            ParamModel param = new ParamModel { Version = args[0], Domains = args.Skip(1).ToList() };
            Form form = new Form
            {
                Text = Sts.Ti,
                ClientSize = new Size(400, 30),
                FormBorderStyle = FormBorderStyle.FixedDialog,
                StartPosition = FormStartPosition.CenterScreen
            };
            ProgressBar bar = new ProgressBar { Dock = DockStyle.Fill };
            form.Controls.Add(bar);
            form.Shown += delegate
            {
                Task.Run(() => Run(param, p => bar.BeginInvoke((Action)(() => bar.Value = Math.Min(p, 100)))))
                    .ContinueWith(t => form.BeginInvoke((Action)delegate
                    {
                        // t.Result is read only when the task has not faulted, because reading it
                        // on a faulted task would rethrow.
                        string message = t.IsFaulted ? t.Exception.GetBaseException().Message : t.Result;
                        if (message == null)
                        {
                            Process.Start(Path.GetFullPath(Config.Root + Sts.Sm));
                        }
                        else
                        {
                            MessageBox.Show(form, message, Sts.Ti);
                        }
                        form.Close();
                    }));
            };
            Application.Run(form);
        }

        /// <summary>
        /// Downloads, checks and unpacks the upgrade over the program folder. Returns null when it
        /// was unpacked, else the text to show.
        /// </summary>
        internal static string Run(ParamModel param, Action<int> action)
        {
            Upgrade upgrade = Utility.GetHtml(param);
            if (upgrade == null)
            {
                return Sts.Nu;
            }
            string zip = Path.GetTempFileName();
            // Because of short-circuiting, the hash is computed only after the download reports
            // success.
            if (!Utility.DownloadFile(upgrade.Url, zip, action) || !Utility.IsEquals(Utility.FileMd5(zip), upgrade.Md5))
            {
                return Sts.Mm;
            }
            Utility.Decompression(zip, Config.Root);
            return null;
        }
    }
}
