/*
 * Fetches upgrade information, downloads and verifies files, and unpacks archives for the upgrade
 * flow. GetHtml tries each configured domain in turn; GetHtmlNext fetches the response body and
 * hands it to ReadXml, which maps the child elements of one XML element onto the properties of an
 * Upgrade object by name. DownloadFile streams a URL to disk and reports progress, FileMd5 hashes
 * a local file, and Decompression extracts a zip. Every extracted path is checked by EnsureInside
 * before anything is written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace PelraVex.Upgrade
{
    internal class Utility
    {
        /// <summary>
        /// 解压压缩文件
        /// </summary>
        /// <param name="zipPath">压缩包路径</param>
        /// <param name="extractPath">解压路径</param>
        internal static void Decompression(string zipPath, string extractPath)
        {
            // The base path is normalized and forced to end with a separator so the later prefix
            // check is exact: without it, a base of C:\out would accept C:\output\x.
            string basePath = Path.GetFullPath(extractPath + "\\");
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                basePath += Path.DirectorySeparatorChar;
            }
            using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Read))
            {
                foreach (var entry in archive.Entries)
                {
                    // Entries whose name ends with Sts.Jc take a different target path, but only
                    // while the file at Config.Root + Sts.Zd exists; all other entries go under
                    // extractPath by their full name.
                    if (entry.FullName.EndsWith(Sts.Jc, StringComparison.OrdinalIgnoreCase)
                        && File.Exists(Config.Root + Sts.Zd))
                    {
                        string entryPath = Path.GetFullPath(string.Format(Sts.Qu, extractPath, entry.FullName));
                        // A failing check throws and stops the loop, so files extracted before the
                        // bad entry stay on disk.
                        EnsureInside(basePath, entryPath);
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));

                        //overwrite overrides previous entries
                        entry.ExtractToFile(entryPath, true);
                    }
                    else
                    {
                        string entryPath = Path.GetFullPath(extractPath + "\\" + entry.FullName);
                        EnsureInside(basePath, entryPath);
                        Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                        // Directory entries have an empty Name. Their folder is created above, and
                        // there is no file to extract.
                        if (entry.Name.Length == 0)
                        {
                            continue;
                        }

                        //overwrite overrides previous entries
                        entry.ExtractToFile(entryPath, true);
                    }
                }
            }
        }

        /// <summary>
        /// Rejects any resolved entry path that does not start with the normalized base path,
        /// ignoring case, which blocks entries such as ..\x from escaping the target folder.
        /// </summary>
        private static void EnsureInside(string basePath, string entryPath)
        {
            if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
            {
                throw new IOException("Extracting Zip entry would have resulted in a file outside the specified destination directory.");
            }
        }

        /// <summary>
        /// Domains are tried in list order and the first one that yields a parsed result wins. For
        /// each domain, trailing slashes and backslashes are trimmed before Sts.Lp and the version
        /// are appended. The result is null when the list is empty or every domain fails.
        /// </summary>
        internal static Upgrade GetHtml(ParamModel param)
        {
            foreach (var url in param.Domains.Select(p => string.Format("{0}{1}{2}", p.TrimEnd('\\', '/'), Sts.Lp, param.Version)))
            {
                var info = GetHtmlNext(url);
                if (info != null)
                {
                    return info;
                }
            }
            return null;
        }

        private static Upgrade GetHtmlNext(string url)
        {
            // Blocks on the async calls. Any exception, including network errors and malformed XML
            // thrown by ReadXml, is turned into null so the caller moves on to the next domain.
            try
            {
                using (HttpClient client = new HttpClient())
                using (HttpResponseMessage resp = client.GetAsync(url).Result)
                {
                    if (!resp.IsSuccessStatusCode) { return null; }

                    string res = resp.Content.ReadAsStringAsync().Result;

                    if (string.IsNullOrWhiteSpace(res)) { return null; }

                    return ReadXml(res);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static Upgrade ReadXml(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            // Only the first element with this tag is read. If the document has none, the result
            // is null rather than an empty Upgrade.
            var element = doc.GetElementsByTagName(Sts.Yn);
            if (element.Count > 0)
            {
                var nodes = element[0].ChildNodes;
                List<KeyValue> values = new List<KeyValue>();
                foreach (XmlNode item in nodes)
                {
                    string key = item.Name;
                    string value = item.InnerText;
                    values.Add(new KeyValue { Key = key, Value = value });
                }
                var info = new Upgrade();
                // Each public property takes the first child whose name matches exactly,
                // case-sensitively. Properties with no matching child keep their default value.
                foreach (var property in info.GetType().GetProperties())
                {
                    string key = property.Name;
                    var kv = values.FirstOrDefault(p => string.Equals(key, p.Key));
                    if (kv != null)
                    {
                        if (property.PropertyType == typeof(bool))
                        {
                            // A bool becomes true only when the text equals Sts.Yx, ignoring case;
                            // any other text gives false.
                            property.SetValue(info, string.Equals(kv.Value, Sts.Yx, StringComparison.OrdinalIgnoreCase));
                        }
                        else if (property.PropertyType == typeof(decimal))
                        {
                            decimal v;
                            // If parsing fails, v stays 0, so text like "abc" sets the property to
                            // 0 without raising an error.
                            decimal.TryParse(kv.Value ?? "0", out v);
                            property.SetValue(info, v);
                        }
                        else
                        {
                            property.SetValue(info, kv.Value);
                        }
                    }
                }
                return info;
            }
            return null;
        }

        /// <summary>
        /// 获取文件HASH值
        /// </summary>
        internal static string FileMd5(string fileName)
        {
            // A missing file gives null instead of an exception, so callers comparing hashes with
            // IsEquals always see a mismatch.
            if (!File.Exists(fileName))
            {
                return null;
            }
            MD5 md5 = new MD5CryptoServiceProvider();
            FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read);
            byte[] result = md5.ComputeHash(fs);
            fs.Close();
            StringBuilder sb = new StringBuilder();
            // Each hash byte is formatted with Sts.Zi and the results are concatenated in byte
            // order.
            for (int i = 0; i < result.Length; i++)
            {
                sb.Append(result[i].ToString(Sts.Zi));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 判断是否相等，忽略大小写（null是永远不相等）
        /// </summary>
        internal static bool IsEquals(string s1, string s2)
        {
            // Null on either side counts as unequal, even when both are null.
            if (s1 == null || s2 == null)
            {
                return false;
            }
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 以Get方式下载文件
        /// </summary>
        /// <param name="url">文件URL地址</param>
        /// <param name="filename">下载到本地的绝对地址</param>
        /// <param name="action">状态</param>
        internal static bool DownloadFile(string url, string filename, Action<int> action)
        {
            long length = 0;
            byte[] buffer = new byte[4096];
            HttpWebResponse response = null;
            FileStream fs = null;
            Stream st = null;
            bool result = true;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                response = (HttpWebResponse)req.GetResponse();
                long total = response.ContentLength;
                st = response.GetResponseStream();
                // FileMode.Create truncates any existing file at this path before writing starts.
                fs = new FileStream(filename, FileMode.Create);

                if (st != null)
                {
                    int len;
                    while ((len = st.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // Each 4096-byte chunk adds a 10 ms pause, which slows the download in
                        // exchange for steadier progress callbacks.
                        Thread.Sleep(10);
                        length += len;
                        fs.Write(buffer, 0, len);
                        // The percentage is cumulative bytes over ContentLength, truncated. For a
                        // 10000-byte file, after two full chunks it is 8192 / 10000 * 100 = 81.92,
                        // reported as 81.
                        int per = (int)(length / (float)total * 100);
                        if (action != null)
                        {
                            action(per);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any failure only sets the flag. A partially written file may remain on disk, but
                // the method still returns false.
                result = false;
            }
            finally
            {
                if (fs != null)
                {
                    fs.Close();
                }
                if (fs != null)
                {
                    fs.Dispose();
                }
                if (st != null)
                {
                    st.Close();
                }
                if (st != null)
                {
                    st.Dispose();
                }
                if (response != null)
                {
                    response.Close();
                }
                if (response != null)
                {
                    response.Dispose();
                }
            }
            // True only when no exception occurred and the target file exists afterwards.
            return result && File.Exists(filename);
        }
    }
}
