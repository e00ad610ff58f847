using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using DwrUi.Forms;
using PelraVex;
using PelraVex.Common;
using PelraVex.Handle;
using PelraVex.Model;

namespace SiteManager.MainForm
{
	internal class RegisterPage : BaseForm
	{
		public RegisterPage()
		{
			TextBox code = new TextBox
			{
				Location = new Point(20, 20),
				Width = 260
			};
			Button button = new Button
			{
				Text = "注册",
				Location = new Point(290, 18)
			};
			button.Click += delegate
			{
				MessageBox.Show(this, Rg(code.Text));
			};
			base.Controls.AddRange(new Control[2] { code, button });
			base.ClientSize = new Size(390, 60);
			this.Text = "注册产品";
		}

		/// <summary>
		/// Sends the code to the licence server and stores it only when the server accepts.
		/// Returns the text to show.
		/// </summary>
		internal static string Rg(string code)
		{
			if (string.IsNullOrWhiteSpace(code))
			{
				return AppStrings.Ec;
			}
			try
			{
				string text = LicenseInfo.Ask(code, out DateTime expiry);
				if (expiry != DateTime.MinValue)
				{
					Cuy.Set("Code", code);
					Cuy.Set("Expiry", expiry.Ticks.ToString());
					ConfigInitializer.Gv();
				}
				return text;
			}
			catch (Exception ex)
			{
				return ex.GetBaseException().Message;
			}
		}
	}

	internal class MemberPage : BaseForm
	{
		public MemberPage()
		{
			base.Controls.Add(new Label
			{
				Text = AppState.A19 ? string.Format(AppStrings.Mr, LicenseInfo.D) : string.Format(AppStrings.Mt, AppState.A17),
				Dock = DockStyle.Fill,
				TextAlign = ContentAlignment.MiddleCenter
			});
			base.ClientSize = new Size(360, 80);
			this.Text = "会员中心";
		}
	}

	internal class UpgradePage : BaseForm
	{
		/// <summary>
		/// The upgrade button starts the upgrader beside the program with the version and
		/// AppConfig.Wu, after a database backup when backup is true, and exits.
		/// </summary>
		public UpgradePage(bool backup)
		{
			string version = typeof(UpgradePage).Assembly.GetName().Version.ToString();
			Button button = new Button
			{
				Text = "立即升级",
				Location = new Point(250, 18),
				AutoSize = true
			};
			button.Click += delegate
			{
				if (backup)
				{
					FormExtensions.BackupDatabase(string.Format(UrlTemplates.Km, AppConfig.DataDir), out var _, out var _);
				}
				Process.Start(System.IO.Path.GetFullPath(string.Format(AppStrings.Qf, ValmeRel.ObjectExt.TrimEndSlash(AppDomain.CurrentDomain.BaseDirectory))), version + " " + AppConfig.Wu);
				// Application.Exit runs once the modal loop has ended, or Mono keeps the main loop running.
				base.Owner.BeginInvoke(new Action(Application.Exit));
				Close();
			};
			base.Controls.AddRange(new Control[2]
			{
				new Label
				{
					Text = string.Format(AppStrings.Cv, version),
					Location = new Point(20, 22),
					AutoSize = true
				},
				button
			});
			base.ClientSize = new Size(360, 60);
			this.Text = "软件升级";
		}
	}
}
