using System;
using System.IO;

namespace HarvesterCore
{
    /// <summary>
    /// Files of the program's workspace: the folder the program runs from. Absolute paths are
    /// taken as they are.
    /// </summary>
    public static class CoreWorkspace
    {
        /// <summary>
        /// The full path of name (a file or folder) in the workspace.
        /// </summary>
        public static String GetFile(String name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        /// <summary>
        /// The full path of name when that file exists, otherwise null.
        /// </summary>
        public static String LocateFile(String name)
        {
            String path = GetFile(name);
            return File.Exists(path) ? path : null;
        }

        /// <summary>
        /// The text of the file, or null when there is no name or it cannot be read (the
        /// failure becomes CoreUtils' last error).
        /// </summary>
        public static String LoadFile(String name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return null;
            }
            try
            {
                return File.ReadAllText(GetFile(name));
            }
            catch (Exception)
            {
                CoreUtils.LastError("File", "read", name);
                return null;
            }
        }
    }
}
