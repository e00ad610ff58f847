using System;
using System.IO;
using Microsoft.VisualBasic.FileIO;

namespace ValmeRel {
    public static class FileHelper {
        /// <summary>
        /// Sends each existing file to the recycle bin; true when all are gone.
        /// </summary>
        public static bool DeleteFilesToRecycleBin(string[] files) {
            try {
                foreach (string file in files) {
                    if (File.Exists(file)) {
                        FileSystem.DeleteFile(file, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    }
                }
                return true;
            } catch (Exception) {
                return false;
            }
        }
    }
}
