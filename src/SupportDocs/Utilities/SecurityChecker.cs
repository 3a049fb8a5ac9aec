using System;
using System.IO;

namespace TalviRio.SupportDocs.Utilities
{
    public static class SecurityChecker
    {
        /// <summary>
        /// NotFound when no such file exists, Unsecure when it lies outside the given folder,
        /// Secure otherwise.
        /// </summary>
        public static SecurityStatus CheckPath(string path, string folder)
        {
            if (!File.Exists(path))
            {
                return SecurityStatus.NotFound;
            }

            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase)
                ? SecurityStatus.Secure
                : SecurityStatus.Unsecure;
        }
    }
}
