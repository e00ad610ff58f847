/*
 * Holds the upgrader's constants and its plain data types. The constants are file names, format
 * strings, a query path and message texts, and Config.Root gives the base directory. The data
 * types are a version with a list of domains, a key/value pair, and an upgrade entry with a
 * version, URL and MD5.
 */
using System;
using System.Collections.Generic;

namespace PelraVex.Upgrade
{
    internal static class Sts
    {
        public const string Jc = "PelraVex.Upgrade.exe";

        public const string Zd = "\\PelraVex.Upgrade.exe";

        /// <summary>
        /// Takes a directory and a file name; ("C:\\app", "PelraVex.Upgrade.exe") gives
        /// "C:\\app\\PelraVex.Upgrade.exe.new".
        /// </summary>
        public const string Qu = "{0}\\{1}.new";

        public const string Lp = "/upgrade?version=";

        public const string Yn = "upgrade";

        public const string Yx = "true";

        /// <summary>
        /// As a numeric format string, "x2" writes a byte as two lowercase hex digits, so 10
        /// becomes "0a".
        /// </summary>
        public const string Zi = "x2";

        public const string Sm = "\\SiteManager.exe";

        public const string Ti = "软件升级";

        public const string Nu = "已是最新版本";

        public const string Mm = "升级包校验失败，未做任何更改";
    }

    internal static class Config
    {
        /// <summary>
        /// Trailing separators are trimmed so that templates beginning with "{0}\\" produce a
        /// single separator.
        /// </summary>
        public static readonly string Root = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');
    }

    internal class ParamModel
    {
        public string Version { get; set; }

        public List<string> Domains { get; set; }
    }

    internal class KeyValue
    {
        public string Key { get; set; }

        public string Value { get; set; }
    }

    internal class Upgrade
    {
        public string Version { get; set; }

        public string Url { get; set; }

        public string Md5 { get; set; }
    }
}
