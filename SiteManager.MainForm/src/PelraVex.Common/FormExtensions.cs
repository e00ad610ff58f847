using System;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using DwrUi.Forms;
using Microsoft.Data.Sqlite;
using PelraVex.Handle;
using PelraVex.Model;

namespace PelraVex.Common
{
	internal static class FormExtensions
	{
		public static void ShowDialogOver(Form owner, BaseForm dialog)
		{
			using (dialog)
			{
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ShowDialog(owner);
			}
		}

		/// <summary>
		/// Shows the text in a small borderless window over the owner, closed after ms.
		/// </summary>
		public static void Success(Form owner, string text, int ms)
		{
			Form tip = new Form
			{
				FormBorderStyle = FormBorderStyle.None,
				ShowInTaskbar = false,
				StartPosition = FormStartPosition.Manual,
				Size = new Size(200, 40)
			};
			tip.Controls.Add(new Label
			{
				Text = text,
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleCenter
			});
			tip.Location = new Point(owner.Left + (owner.Width - tip.Width) / 2, owner.Top + (owner.Height - tip.Height) / 2);
			Timer timer = new Timer
			{
				Interval = ms
			};
			timer.Tick += delegate
			{
				timer.Dispose();
				tip.Close();
			};
			timer.Start();
			tip.Show(owner);
		}

		/// <summary>
		/// A registered copy asks the licence server to confirm its code in the background. A
		/// refusal removes the registration and says so; no answer changes nothing.
		/// </summary>
		public static void StartLicenseCheck(Form form)
		{
			if (!AppState.A19)
			{
				return;
			}
			Task.Run(delegate
			{
				string text = LicenseInfo.Ask(Cuy.Get("Code"), out DateTime expiry);
				if (expiry == DateTime.MinValue)
				{
					Cuy.Set("Code", null);
					Cuy.Set("Expiry", null);
					ConfigInitializer.Gv();
					form.BeginInvoke((Action)delegate
					{
						MessageBox.Show(form, text);
					});
				}
			});
		}

		/// <summary>
		/// Online backup of the database to a timestamped file in dir, recorded in the Backup table.
		/// </summary>
		public static bool BackupDatabase(string dir, out string file, out string error)
		{
			file = null;
			error = null;
			try
			{
				Directory.CreateDirectory(dir);
				DateTime now = DateTime.Now;
				file = Path.GetFullPath(string.Format(AppStrings.Ow, dir, now.ToString("yyyyMMddHHmmssfff") + ".db"));
				using (SqliteConnection source = DatabaseInitializer.Open())
				using (SqliteConnection destination = new SqliteConnection("Pooling=False;Data Source=" + file))
				{
					source.BackupDatabase(destination);
				}
				DatabaseInitializer.Exec("INSERT INTO Backup VALUES($0, $1)", now.Ticks, file);
				return true;
			}
			catch (Exception ex)
			{
				error = ex.Message;
				return false;
			}
		}
	}

	internal static class WindowHelper
	{
		/// <summary>
		/// True when now is before the latest time the program has seen (the clock was turned back).
		/// </summary>
		public static bool Hn(DateTime now, bool isShow)
		{
			if (now >= new DateTime(AppState.A))
			{
				return false;
			}
			if (isShow)
			{
				MessageBox.Show(AppStrings.Tb);
			}
			return true;
		}
	}
}
