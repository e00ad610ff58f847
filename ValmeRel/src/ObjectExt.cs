using System;

namespace ValmeRel {
    public static class ObjectExt {
        public static string TrimEndSlash(string path) {
            return path?.TrimEnd('\\', '/');
        }

        /// <summary>
        /// Case-insensitive equality; null is never equal, as Utility.IsEquals.
        /// </summary>
        public static bool IsEquals(string s1, string s2) {
            if (s1 == null || s2 == null) {
                return false;
            }
            return string.Equals(s1, s2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
