using System;
using System.IO;
using System.Reflection;

namespace Ixtelin.WelmeVia
{
    public static class PathHelper
    {
        public static string FixPathTraversal(this string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            try
            {
                return path
                    .Replace("../", string.Empty)
                    .Replace("..\\", string.Empty);
            }
            catch (Exception)
            {
                return path;
            }
        }

        public static string GetExecutingAssemblyDirectory()
        {
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
