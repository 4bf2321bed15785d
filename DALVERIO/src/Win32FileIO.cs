using System;
using System.Collections.Generic;
using System.IO;

namespace DALVERIO
{
    /// <summary>
    /// What a folder listing records for a file: its last write time, in local time.
    /// </summary>
    public class FileSizeAndDate
    {
        public DateTime dt;

        public FileSizeAndDate(DateTime dtLastWrite)
        {
            dt = dtLastWrite;
        }
    }

    /// <summary>
    /// The value a folder listing stores for a folder. Callers use only the folder paths (the
    /// keys), so it carries nothing.
    /// </summary>
    public class FileCountAndSize
    {
    }

    /// <summary>
    /// File and folder writes for paths of any length. .NET handles long paths itself, so these are
    /// plain System.IO calls; a leading \\?\ or \\?\UNC\ that callers add for the old path limit
    /// is removed first.
    /// </summary>
    public static class Win32FileIOExport
    {
        /// <summary>
        /// Copies a file; an existing target is replaced unless bFailIfExists is set. Returns false,
        /// after logging the reason, when the copy fails.
        /// </summary>
        public static bool Copy(string sExistingFileName, string sNewFileName, bool bFailIfExists)
        {
            try
            {
                File.Copy(Win32FileIOImport.RemoveLongPathPrefix(sExistingFileName), Win32FileIOImport.RemoveLongPathPrefix(sNewFileName), !bFailIfExists);
                return true;
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error copying '{0}' to '{1}': {2}", sExistingFileName, sNewFileName, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Creates the directory and any missing parent. Returns true when the directory exists
        /// afterwards, also when it was already there. The security attributes pointer is not used:
        /// the directory gets the default permissions.
        /// </summary>
        public static bool CreateDirectory(string sPathName, IntPtr lpSecurityAttributes)
        {
            try
            {
                Directory.CreateDirectory(Win32FileIOImport.RemoveLongPathPrefix(sPathName));
                return true;
            }
            catch (Exception ex)
            {
                BPSUtilities.WriteLog("Error creating folder '{0}': {1}", sPathName, ex.Message);
                return false;
            }
        }
    }

    /// <summary>
    /// File and folder reads (and a delete) for paths of any length; see Win32FileIOExport.
    /// </summary>
    public static class Win32FileIOImport
    {
        /// <summary>
        /// Lists the whole tree under sRoot: every subfolder (not sRoot itself) into dictFolders,
        /// and every file matching sPattern in sRoot or below into dictFiles with its last write
        /// time. Keys are full paths that start with sRoot as given (without a long-path prefix),
        /// e.g. sRoot\sub\file.dwg. Hidden files are listed too; folders that can't be read are
        /// skipped. An existing key is overwritten. A missing sRoot lists nothing.
        /// </summary>
        public static void ListLongDirectoriesAndFiles(string sRoot, string sPattern, ref Dictionary<string, FileCountAndSize> dictFolders, ref Dictionary<string, FileSizeAndDate> dictFiles)
        {
            string sPath = RemoveLongPathPrefix(sRoot);
            if (!Directory.Exists(sPath))
            {
                BPSUtilities.WriteLog("Folder '{0}' not found", sRoot);
                return;
            }

            EnumerationOptions options = new EnumerationOptions();
            options.RecurseSubdirectories = true;
            options.IgnoreInaccessible = true;
            options.AttributesToSkip = 0;
            options.MatchType = MatchType.Win32;

            foreach (string sFolder in Directory.EnumerateDirectories(sPath, "*", options))
            {
                dictFolders[sFolder] = new FileCountAndSize();
            }

            foreach (string sFile in Directory.EnumerateFiles(sPath, string.IsNullOrEmpty(sPattern) ? "*" : sPattern, options))
            {
                dictFiles[sFile] = new FileSizeAndDate(File.GetLastWriteTime(sFile));
            }
        }

        /// <summary>
        /// Deletes a file. Throws when the file can't be deleted; a missing file is no error.
        /// </summary>
        public static void Delete(string sFileName)
        {
            File.Delete(RemoveLongPathPrefix(sFileName));
        }

        /// <summary>
        /// \\?\UNC\server\share\x becomes \\server\share\x and \\?\C:\x becomes C:\x; other paths
        /// are returned unchanged.
        /// </summary>
        internal static string RemoveLongPathPrefix(string sPath)
        {
            if (sPath == null)
                return null;
            if (sPath.StartsWith(@"\\?\UNC\", StringComparison.OrdinalIgnoreCase))
                return @"\\" + sPath.Substring(@"\\?\UNC\".Length);
            if (sPath.StartsWith(@"\\?\", StringComparison.Ordinal))
                return sPath.Substring(@"\\?\".Length);
            return sPath;
        }
    }
}
