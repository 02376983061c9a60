/*
 * String helpers for file paths: one strips parent-directory sequences from a path, and the other
 * returns the directory of the running assembly.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ixtelin.WelmeVia
{
    public static class PathHelper
    {
        /// <summary>
        /// Removes every "../" and "..\" sequence and leaves all other text in place, e.g. "a/../b"
        /// becomes "a/b". A ".." with no trailing separator, as in "a/..", is kept. Null or empty
        /// input is returned unchanged.
        /// </summary>
        public static string FixPathTraversal(this string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                return path;
            }

            try
            {
                // Repeated until nothing changes, since a removal can join the parts around it
                // into a new parent reference (....// becomes ../).
                string previous;
                // The loop ends because every pass that changes the string also makes it shorter.
                do
                {
                    previous = path;
                    path = path
                        .Replace("../", string.Empty)
                        .Replace("..\\", string.Empty);
                } while (path != previous);

                return path;
            }
            catch (Exception)
            {
                return path;
            }
        }

        public static string GetExecutingAssemblyDirectory()
        {
            // CodeBase is a URI, so its path is percent-escaped; UnescapeDataString turns, for
            // example, %20 back into a space before the file name is dropped.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }
    }
}
