/*
 * Looks up the Windows and system folder paths through Environment.GetFolderPath.
 */
using System;

namespace ValmeRel {
    public class EnvironmentHelper {
        public static string GetWindowsDir() {
            // Option None returns the path without creating the folder or checking that it exists.
            return Environment.GetFolderPath(Environment.SpecialFolder.Windows, Environment.SpecialFolderOption.None);
        }

        public static string GetSystemDir() {
            return Environment.GetFolderPath(Environment.SpecialFolder.System, Environment.SpecialFolderOption.None);
        }
    }
}
