using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;

namespace PelraVex.Model
{
	internal static class LicenseInfo
	{
		public static DateTime D = DateTime.MinValue;

		/// <summary>
		/// Asks the licence server about the code and returns its answer. The expiry is set only
		/// when the server accepts; otherwise it stays MinValue.
		/// </summary>
		internal static string Ask(string code, out DateTime expiry)
		{
			expiry = DateTime.MinValue;
			HttpResponseMessage resp = new HttpClient().GetAsync(string.Format(UrlTemplates.Lc, AppConfig.Wu, Uri.EscapeDataString(code))).Result;
			string text = resp.Content.ReadAsStringAsync().Result;
			if (resp.IsSuccessStatusCode)
			{
				DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry);
			}
			return text;
		}
	}

	internal class CleanupRule
	{
		private readonly TimeSpan age;

		private readonly int keep;

		private readonly string dir;

		public CleanupRule(TimeSpan age, int keep, string dir)
		{
			this.age = age;
			this.keep = keep;
			this.dir = dir;
		}

		/// <summary>
		/// Deletes the files older than age, always keeping the newest keep files.
		/// </summary>
		public void Run()
		{
			DateTime limit = DateTime.Now - age;
			foreach (FileInfo file in new DirectoryInfo(dir).GetFiles().OrderByDescending(p => p.LastWriteTime).Skip(keep))
			{
				if (file.LastWriteTime < limit)
				{
					file.Delete();
				}
			}
		}
	}

	internal class CleanupSchedule
	{
		public List<CleanupRule> CleanList { get; set; }

		public TimeSpan DueTime { get; set; }

		public TimeSpan Period { get; set; }
	}
}
