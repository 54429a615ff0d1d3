using System;
using System.IO;
using System.Runtime.InteropServices;

namespace gartaVia.Util
{
    /// <summary>
    /// The program's shortcut that starts it with Windows: ValvoNix.lnk in <c>dir</c>, the user's
    /// Startup folder when <c>dir</c> is empty. Written through the Windows Script Host.
    /// </summary>
    public static class ShortcutUtils
    {
        private const string Name = "ValvoNix";

        /// <summary>
        /// False when the shortcut could not be written.
        /// </summary>
        public static bool CreateShortcut(string dir, string args = "")
        {
            try
            {
                var shortcut = Shell().CreateShortcut(PathOf(dir, Name));
                shortcut.TargetPath = Environment.ProcessPath;
                shortcut.WorkingDirectory = AppContext.BaseDirectory;
                shortcut.Arguments = args ?? "";
                shortcut.Save();
                return true;
            }
            catch (Exception e) when (e is COMException || e is UnauthorizedAccessException || e is IOException || e is ArgumentException)
            {
                return false;
            }
        }

        public static void DeleteShortcut(string dir, string name)
        {
            try
            {
                File.Delete(PathOf(dir, name));
            }
            catch (Exception e) when (e is UnauthorizedAccessException || e is IOException)
            {
            }
        }

        public static bool IsShortcutExit()
        {
            return File.Exists(PathOf("", Name));
        }

        /// <summary>
        /// The arguments the shortcut starts the program with; "" when there is no shortcut.
        /// </summary>
        public static string GetShortcutArgs(string dir)
        {
            var path = PathOf(dir, Name);
            if (!File.Exists(path))
            {
                return "";
            }
            try
            {
                return (string)Shell().CreateShortcut(path).Arguments ?? "";
            }
            catch (COMException)
            {
                return "";
            }
        }

        private static string PathOf(string dir, string name)
        {
            return Path.Combine(string.IsNullOrEmpty(dir) ? Environment.GetFolderPath(Environment.SpecialFolder.Startup) : dir, name + ".lnk");
        }

        private static dynamic Shell()
        {
            return Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell", true));
        }
    }
}
