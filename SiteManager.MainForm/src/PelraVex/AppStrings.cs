/*
 * Constant texts and format strings. They cover file names, path templates that take a directory
 * as {0}, the appcmd location and arguments, server URL templates and user messages.
 */
namespace PelraVex
{
	internal static class AppStrings
	{
		public const string Hc = "ValmeRel|Microsoft.Data.Sqlite";

		public const string Li = "{0}.dll";

		public const string Me = "PelraVex.Upgrade.exe";

		/// <summary>
		/// Joins a directory and a file name; ("C:\\d", "x.db") gives "C:\\d\\x.db".
		/// </summary>
		public const string Ow = "{0}\\{1}";

		public const string Jx = "提示";

		public const string Jc = "缺少文件：{0}";

		public const string Io = "初始化失败";

		public const string Nx = "-site";

		public const string Vs = "{0}\\PelraVex.Upgrade.exe.new";

		public const string Qf = "{0}\\PelraVex.Upgrade.exe";

		public const string Ia = "缓存已刷新";

		public const string Og = "{0}\\Log";

		/// <summary>
		/// AppCmd.FilePath expands %windir% on every read, so changing the variable changes the
		/// path.
		/// </summary>
		public const string Ac = "%windir%\\System32\\inetsrv\\appcmd.exe";

		public const string Ad = "add site /name:\"{0}\" /physicalPath:\"{1}\"";

		public const string Tb = "系统时间异常，请校准时间";

		public const string Ec = "请输入注册码";

		public const string Mr = "已注册，有效期至 {0:yyyy-MM-dd}";

		public const string Mt = "试用版，试用期至 {0:yyyy-MM-dd}";

		public const string Cv = "当前版本：{0}";
	}

	internal static class UrlTemplates
	{
		public const string Gl = "{0}";

		public const string Vd = "{0}/buy";

		public const string Km = "{0}\\Backup";

		/// <summary>
		/// {1} must already be URL-escaped by the caller; the code "AB 12" is passed as "AB%2012".
		/// </summary>
		public const string Lc = "{0}/license?code={1}";
	}
}
