/*
 * Each page of the main window is a user control that shows only its title, in an auto-sized label
 * at (20, 20). The subclasses differ only in the title they pass to TitlePage.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SiteManager.MainForm
{
	internal class TitlePage : UserControl
	{
		public TitlePage(string title)
		{
			// AutoSize makes the label grow to fit its text, so a long title is not clipped.
			base.Controls.Add(new Label
			{
				Text = title,
				AutoSize = true,
				Location = new Point(20, 20)
			});
		}
	}

	internal class IisPage : TitlePage
	{
		public IisPage() : base("IIS网站管理")
		{
		}
	}

	internal class InstallPage : TitlePage
	{
		public InstallPage() : base("一键安装卸载IIS")
		{
		}
	}

	internal class ShortcutPage : TitlePage
	{
		public ShortcutPage() : base("快捷菜单设置")
		{
		}
	}

	internal class BackupPage : TitlePage
	{
		public BackupPage() : base("网站备份还原")
		{
		}
	}

	internal class SettingsPage : TitlePage
	{
		public SettingsPage() : base("系统选项配置")
		{
		}
	}
}
