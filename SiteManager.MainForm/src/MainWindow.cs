/*
 * Builds the main window from a purple framed panel holding a large-icon menu strip, a white page
 * area and a status strip, then wires hover-to-open drop-downs, delta-based resizing, menu
 * handlers and background backup work. The constructor fixes the order: layout and the first page
 * come first, then it blocks on AppState.InitTask, and only then are backups scheduled, menu
 * handlers attached and the license check started. ShowPage is the one place that swaps pages in
 * pl2, and RegisterResize relies on it leaving at most one child there. Menu wiring depends on a
 * single comparison of DateTime.Now with AppState.A17, made at construction.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DwrUi.Forms;
using PelraVex;
using PelraVex.Common;
using PelraVex.Handle;
using PelraVex.Model;

namespace SiteManager.MainForm
{
	internal class MainWindow : BaseForm
	{
		private IContainer components = null;

		private Panel pl1;

		private MenuStrip Msp;

		private ToolStripMenuItem TsmIis;

		private Panel pl2;

		private StatusStrip ssp;

		private ToolStripMenuItem TsmInstall;

		private ToolStripMenuItem TsmBak;

		private ToolStripMenuItem TsmSetting;

		private ToolStripMenuItem TsmMenu;

		private ToolStripMenuItem TsmHelp;

		private ToolStripMenuItem TsmHome;

		private ToolStripMenuItem TsmRg;

		private ToolStripMenuItem TsmBuy;

		private ToolStripMenuItem TsmReg;

		private ToolStripDropDownButton TslCache;

		private ToolStripMenuItem TsmUgd;

		private ToolStripMenuItem TsmUser;

		public MainWindow()
		{
			// InitializeComponent must run first, because every handler below attaches to controls
			// it creates.
			InitializeComponent();
			// Hovering the content panel activates the window, so a click on an inactive window is
			// not spent on focusing it.
			pl1.MouseEnter += delegate
			{
				Activate();
			};
			// Only items that have drop-down children are collected. For those, both hover and
			// mouse-up open the list, so no extra click is needed.
			List<ToolStripMenuItem> dropDownMenus = new List<ToolStripMenuItem>();
			// With the layout built below, this collects TsmRg and TsmHelp, the only top-level
			// items that are given child items.
			foreach (object item in Msp.Items)
			{
				if (item is ToolStripMenuItem toolStripMenuItem && toolStripMenuItem.DropDownItems.Count > 0)
				{
					dropDownMenus.Add(toolStripMenuItem);
				}
			}
			foreach (ToolStripMenuItem menu in dropDownMenus)
			{
				menu.MouseUp += delegate(object s, MouseEventArgs e)
				{
					((ToolStripMenuItem)s).ShowDropDown();
				};
				menu.MouseEnter += delegate(object s, EventArgs e)
				{
					((ToolStripMenuItem)s).ShowDropDown();
				};
			}
			// RegisterResize records the current size as its starting point, so it has to run
			// after InitializeComponent has set ClientSize.
			RegisterResize(this);
			SetupCacheButton();
			// This first page is shown before the InitTask wait and before LoadMenus, so it does
			// not depend on the A17 comparison made there.
			ShowPage(new IisPage());
			// The database, resource and config initialisation started in Main must finish before
			// the backup and menu setup below read settings from it.
			Task.WaitAll(AppState.InitTask);
			StartBackups(this);
			LoadMenus();
			FormExtensions.StartLicenseCheck(this);
		}

		/// <summary>
		/// The panels are grown by how much the form's size changed since the last event, not set
		/// to the new size. For example, going from 1024 to 1124 wide adds 100 to pl1, pl2 and the
		/// current page. The stored size is then updated, so each change is applied only once.
		/// </summary>
		private static void RegisterResize(MainWindow self)
		{
			// These two locals are captured by the closure and hold the last-seen size across
			// every SizeChanged event.
			int formWidth = self.Width;
			int formHeight = self.Height;
			self.SizeChanged += delegate
			{
				int deltaWidth = self.Size.Width - formWidth;
				int deltaHeight = self.Size.Height - formHeight;
				self.pl1.Size = new Size(self.pl1.Size.Width + deltaWidth, self.pl1.Size.Height + deltaHeight);
				self.pl2.Size = new Size(self.pl2.Size.Width + deltaWidth, self.pl2.Size.Height + deltaHeight);
				// Only the first child of pl2 is resized, because ShowPage keeps at most one page
				// there.
				Control control = self.pl2.Controls.Count > 0 ? self.pl2.Controls[0] : null;
				if (control != null)
				{
					control.Size = new Size(control.Size.Width + deltaWidth, control.Size.Height + deltaHeight);
				}
				formWidth = self.Size.Width;
				formHeight = self.Size.Height;
			};
		}

		private void ShowPage(UserControl page)
		{
			// Sizing the page to pl2 before it is added gives RegisterResize's later deltas the
			// right base to grow from.
			page.Width = pl2.Width;
			page.Height = pl2.Height;
			// When this check returns true, the current page is left in place and the new one is
			// disposed without being added.
			if (WindowHelper.Hn(DateTime.Now, isShow: true))
			{
				page.Dispose();
				return;
			}
			// The old page is detached and disposed before the new one is added, so pl2 never
			// holds two pages at once.
			Control old = pl2.Controls.Count > 0 ? pl2.Controls[0] : null;
			pl2.Controls.Clear();
			old?.Dispose();
			pl2.Controls.Add(page);
		}

		private void LoadMenus()
		{
			TsmUgd.Click += delegate
			{
				// The upgrade dialog opens here with backup false, while the blocked-menu action
				// below passes true.
				FormExtensions.ShowDialogOver(this, new UpgradePage(backup: false));
			};
			TsmReg.Click += delegate
			{
				FormExtensions.ShowDialogOver(this, new RegisterPage());
			};
			TsmUser.Click += delegate
			{
				FormExtensions.ShowDialogOver(this, new MemberPage());
			};
			TsmHome.Click += delegate
			{
				// The URL is built by filling a UrlTemplates format string with AppConfig.Wu and
				// then handed to Process.Start.
				Process.Start(string.Format(UrlTemplates.Gl, AppConfig.Wu));
			};
			TsmBuy.Click += delegate
			{
				Process.Start(string.Format(UrlTemplates.Vd, AppConfig.Wu));
			};
			// The trial date is checked once, when the window is built. A window left open past
			// A17 keeps its normal page handlers.
			if (DateTime.Now > AppState.A17)
			{
				// A single shared action stands in for all five page handlers, so every page menu
				// opens the upgrade dialog instead of a page.
				Action action = delegate
				{
					FormExtensions.ShowDialogOver(this, new UpgradePage(backup: true));
				};
				TsmIis.Click += delegate
				{
					action();
				};
				TsmInstall.Click += delegate
				{
					action();
				};
				TsmMenu.Click += delegate
				{
					action();
				};
				TsmBak.Click += delegate
				{
					action();
				};
				TsmSetting.Click += delegate
				{
					action();
				};
			}
			else
			{
				// Each click builds a fresh page and ShowPage disposes the previous one, so a page
				// keeps no state between visits.
				TsmIis.Click += delegate
				{
					ShowPage(new IisPage());
				};
				TsmInstall.Click += delegate
				{
					ShowPage(new InstallPage());
				};
				TsmMenu.Click += delegate
				{
					ShowPage(new ShortcutPage());
				};
				TsmBak.Click += delegate
				{
					ShowPage(new BackupPage());
				};
				TsmSetting.Click += delegate
				{
					ShowPage(new SettingsPage());
				};
			}
		}

		private void SetupCacheButton()
		{
			TslCache.Click += delegate
			{
				// Refresh runs on the UI thread, so the success message appears only after it
				// returns.
				Cuy.Refresh();
				FormExtensions.Success(this, AppStrings.Ia, 500);
			};
		}

		private static void StartBackups(MainWindow self)
		{
			// Backups, cleanup and the metadata task run only when A19 is set and the time stored
			// in A is before D.
			if (!AppState.A19 || new DateTime(AppState.A) >= LicenseInfo.D)
			{
				return;
			}
			// dir is shared by the startup backup, the close backup and the first cleanup rule, so
			// all three use the same folder.
			string dir = string.Format(UrlTemplates.Km, AppConfig.DataDir);
			Action backup = delegate
			{
				// Both out results are discarded.
				FormExtensions.BackupDatabase(dir, out var _, out var _);
			};
			// Flag AtStart runs a backup at startup on a worker thread, so the window is not blocked.
			if (new BackupSettingsStore().Get().AtStart)
			{
				Task.Run(delegate
				{
					backup();
				});
			}
			// Flag OnClose runs a backup on close. It runs synchronously with the window hidden and the
			// process at lower priority, so the process stays alive until the backup ends.
			self.Closed += delegate
			{
				// The settings are read again at close time, so an OnClose change made while the
				// window was open still takes effect.
				if (new BackupSettingsStore().Get().OnClose)
				{
					self.Visible = false;
					Process currentProcess = Process.GetCurrentProcess();
					currentProcess.PriorityBoostEnabled = false;
					currentProcess.PriorityClass = ProcessPriorityClass.BelowNormal;
					backup();
				}
			};
			// Both folders are cleaned using a 30-day rule. The first pass runs 30 seconds after
			// start, then every 30 minutes.
			CleanupSchedule schedule = new CleanupSchedule
			{
				CleanList = new List<CleanupRule>
				{
					new CleanupRule(TimeSpan.FromDays(30.0), 1, dir),
					new CleanupRule(TimeSpan.FromDays(30.0), 1, string.Format(AppStrings.Og, AppConfig.DataDir))
				}
			};
			schedule.DueTime = TimeSpan.FromSeconds(30.0);
			schedule.Period = TimeSpan.FromMinutes(30.0);
			// The call is not awaited, so the constructor goes on while the schedule runs.
			CleanupScheduler.StartAsync(schedule);
			// This waits a minute after startup, then calls DeleteOlderThan with 30.
			Task.Run(delegate
			{
				// This blocks one thread-pool thread for the whole minute.
				Thread.Sleep(60000);
				BackupMetadata.DeleteOlderThan(30);
			});
		}

		protected override void Dispose(bool disposing)
		{
			// base.Dispose runs even when components is null, so the form's child controls are
			// still released.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Layout is suspended on pl1, Msp, ssp and the form while properties are set, and resumed
		/// at the end so it runs once. pl1 sits 30 pixels down with height 738, and 30 plus 738
		/// gives exactly the 768 client height.
		/// </summary>
		private void InitializeComponent()
		{
			global::System.ComponentModel.ComponentResourceManager componentResourceManager = new global::System.ComponentModel.ComponentResourceManager(typeof(global::SiteManager.MainForm.MainWindow));
			this.pl1 = new global::System.Windows.Forms.Panel();
			this.pl2 = new global::System.Windows.Forms.Panel();
			this.Msp = new global::System.Windows.Forms.MenuStrip();
			this.TsmIis = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmInstall = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmMenu = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmBak = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmSetting = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmRg = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmBuy = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmReg = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmUser = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmHelp = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmHome = new global::System.Windows.Forms.ToolStripMenuItem();
			this.TsmUgd = new global::System.Windows.Forms.ToolStripMenuItem();
			this.ssp = new global::System.Windows.Forms.StatusStrip();
			this.TslCache = new global::System.Windows.Forms.ToolStripDropDownButton();
			this.pl1.SuspendLayout();
			this.Msp.SuspendLayout();
			this.ssp.SuspendLayout();
			base.SuspendLayout();
			this.pl1.BackColor = global::System.Drawing.Color.FromArgb(103, 58, 183);
			this.pl1.Controls.Add(this.pl2);
			this.pl1.Controls.Add(this.Msp);
			this.pl1.Controls.Add(this.ssp);
			this.pl1.Location = new global::System.Drawing.Point(0, 30);
			this.pl1.Name = "pl1";
			this.pl1.Padding = new global::System.Windows.Forms.Padding(2);
			this.pl1.Size = new global::System.Drawing.Size(1024, 738);
			this.pl1.TabIndex = 0;
			this.pl2.BackColor = global::System.Drawing.Color.White;
			this.pl2.Dock = global::System.Windows.Forms.DockStyle.Fill;
			this.pl2.Location = new global::System.Drawing.Point(2, 92);
			this.pl2.Margin = new global::System.Windows.Forms.Padding(0);
			this.pl2.Name = "pl2";
			this.pl2.Size = new global::System.Drawing.Size(1020, 612);
			this.pl2.TabIndex = 1;
			this.Msp.AutoSize = false;
			this.Msp.BackColor = global::System.Drawing.Color.White;
			this.Msp.ImageScalingSize = new global::System.Drawing.Size(19, 19);
			this.Msp.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[7] { this.TsmIis, this.TsmInstall, this.TsmMenu, this.TsmBak, this.TsmSetting, this.TsmRg, this.TsmHelp });
			this.Msp.Location = new global::System.Drawing.Point(2, 2);
			this.Msp.Name = "Msp";
			this.Msp.Size = new global::System.Drawing.Size(1020, 90);
			this.Msp.TabIndex = 0;
			this.Msp.Text = "menuStrip1";
			this.TsmIis.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmIis.Image = (global::System.Drawing.Image)componentResourceManager.GetObject("TsmIis.Image");
			this.TsmIis.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmIis.Name = "TsmIis";
			this.TsmIis.Size = new global::System.Drawing.Size(93, 86);
			this.TsmIis.Text = "IIS网站管理";
			this.TsmIis.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmIis.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmInstall.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmInstall.Image = global::SiteManager.MainForm.Properties.Resources.install;
			this.TsmInstall.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmInstall.Name = "TsmInstall";
			this.TsmInstall.Size = new global::System.Drawing.Size(121, 86);
			this.TsmInstall.Text = "一键安装卸载IIS";
			this.TsmInstall.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmInstall.TextDirection = global::System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.TsmInstall.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmMenu.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmMenu.Image = global::SiteManager.MainForm.Properties.Resources.dirmenu;
			this.TsmMenu.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmMenu.Name = "TsmMenu";
			this.TsmMenu.Size = new global::System.Drawing.Size(105, 86);
			this.TsmMenu.Text = "快捷菜单设置";
			this.TsmMenu.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmMenu.TextDirection = global::System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.TsmMenu.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmBak.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmBak.Image = global::SiteManager.MainForm.Properties.Resources.bak;
			this.TsmBak.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmBak.Name = "TsmBak";
			this.TsmBak.Size = new global::System.Drawing.Size(105, 86);
			this.TsmBak.Text = "网站备份还原";
			this.TsmBak.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmBak.TextDirection = global::System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.TsmBak.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmSetting.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmSetting.Image = global::SiteManager.MainForm.Properties.Resources.setting;
			this.TsmSetting.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmSetting.Name = "TsmSetting";
			this.TsmSetting.Size = new global::System.Drawing.Size(105, 86);
			this.TsmSetting.Text = "系统选项配置";
			this.TsmSetting.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmSetting.TextDirection = global::System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.TsmSetting.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmRg.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[3] { this.TsmBuy, this.TsmReg, this.TsmUser });
			this.TsmRg.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmRg.Image = global::SiteManager.MainForm.Properties.Resources.pro;
			this.TsmRg.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmRg.Name = "TsmRg";
			this.TsmRg.Size = new global::System.Drawing.Size(68, 86);
			this.TsmRg.Text = "高级";
			this.TsmRg.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmRg.TextDirection = global::System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.TsmRg.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmBuy.Image = global::SiteManager.MainForm.Properties.Resources.chrome;
			this.TsmBuy.Name = "TsmBuy";
			this.TsmBuy.Size = new global::System.Drawing.Size(148, 24);
			this.TsmBuy.Text = "购买注册码";
			this.TsmReg.Image = global::SiteManager.MainForm.Properties.Resources.reg;
			this.TsmReg.Name = "TsmReg";
			this.TsmReg.Size = new global::System.Drawing.Size(148, 24);
			this.TsmReg.Text = "注册产品";
			this.TsmUser.Image = global::SiteManager.MainForm.Properties.Resources.user;
			this.TsmUser.Name = "TsmUser";
			this.TsmUser.Size = new global::System.Drawing.Size(148, 24);
			this.TsmUser.Text = "会员中心";
			this.TsmHelp.DropDownItems.AddRange(new global::System.Windows.Forms.ToolStripItem[2] { this.TsmHome, this.TsmUgd });
			this.TsmHelp.Font = new global::System.Drawing.Font("Microsoft YaHei UI", 10f);
			this.TsmHelp.Image = global::SiteManager.MainForm.Properties.Resources.help;
			this.TsmHelp.ImageScaling = global::System.Windows.Forms.ToolStripItemImageScaling.None;
			this.TsmHelp.Name = "TsmHelp";
			this.TsmHelp.Size = new global::System.Drawing.Size(60, 86);
			this.TsmHelp.Text = "帮助";
			this.TsmHelp.TextAlign = global::System.Drawing.ContentAlignment.BottomCenter;
			this.TsmHelp.TextDirection = global::System.Windows.Forms.ToolStripTextDirection.Horizontal;
			this.TsmHelp.TextImageRelation = global::System.Windows.Forms.TextImageRelation.ImageAboveText;
			this.TsmHome.Image = global::SiteManager.MainForm.Properties.Resources.chrome;
			this.TsmHome.Name = "TsmHome";
			this.TsmHome.Size = new global::System.Drawing.Size(134, 24);
			this.TsmHome.Text = "官网首页";
			this.TsmUgd.Image = global::SiteManager.MainForm.Properties.Resources.upgrade;
			this.TsmUgd.Name = "TsmUgd";
			this.TsmUgd.Size = new global::System.Drawing.Size(134, 24);
			this.TsmUgd.Text = "软件升级";
			this.ssp.AutoSize = false;
			this.ssp.BackColor = global::System.Drawing.Color.FromArgb(224, 224, 224);
			this.ssp.ImageScalingSize = new global::System.Drawing.Size(19, 19);
			this.ssp.Items.AddRange(new global::System.Windows.Forms.ToolStripItem[1] { this.TslCache });
			this.ssp.Location = new global::System.Drawing.Point(2, 704);
			this.ssp.Name = "ssp";
			this.ssp.Size = new global::System.Drawing.Size(1020, 32);
			this.ssp.TabIndex = 2;
			this.ssp.Text = "statusStrip1";
			this.TslCache.Name = "TslCache";
			this.TslCache.Size = new global::System.Drawing.Size(69, 30);
			this.TslCache.Text = "刷新缓存";
			base.AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.None;
			base.ClientSize = new global::System.Drawing.Size(1024, 768);
			base.Controls.Add(this.pl1);
			this.Font = new global::System.Drawing.Font("微软雅黑", 12f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Pixel, 134);
			base.Icon = (global::System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
			this.MinimumSize = new global::System.Drawing.Size(1024, 768);
			base.Name = "MainWindow";
			base.StartPosition = global::System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "飞兔站点管理";
			this.pl1.ResumeLayout(false);
			this.Msp.ResumeLayout(false);
			this.Msp.PerformLayout();
			this.ssp.ResumeLayout(false);
			this.ssp.PerformLayout();
			base.ResumeLayout(false);
		}
	}
}
