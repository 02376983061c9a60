using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;

namespace Ixtelin.DalveLioCleaner
{
    /// <summary>
    /// Deletes the installer's files once the installer has exited. Its one argument is the file
    /// list the installer's Cleaner writes (an XML list of paths); files still in use are tried
    /// again for a while; folders left empty are removed, and the list itself last.
    /// </summary>
    public static class Program
    {
        private const int Attempts = 20;
        private const int RetryWaitTime = 500;

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("usage: DalveLioCleaner <file list>");
                return 2;
            }

            List<string> files;
            using (Stream stream = File.OpenRead(args[0]))
            {
                files = (List<string>)new XmlSerializer(typeof(List<string>)).Deserialize(stream);
            }

            int failed = 0;
            var folders = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                if (Delete(file))
                {
                    folders.Add(Path.GetDirectoryName(file));
                }
                else
                {
                    failed++;
                    Console.Error.WriteLine("could not delete " + file);
                }
            }

            foreach (string folder in folders)
            {
                RemoveEmptyFolders(folder);
            }

            File.Delete(args[0]);
            return failed == 0 ? 0 : 1;
        }

        private static bool Delete(string file)
        {
            for (int attempt = 0; attempt < Attempts; attempt++)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        File.Delete(file);
                    }

                    return true;
                }
                catch (IOException)
                {
                    Thread.Sleep(RetryWaitTime);
                }
                catch (UnauthorizedAccessException)
                {
                    Thread.Sleep(RetryWaitTime);
                }
            }

            return false;
        }

        private static void RemoveEmptyFolders(string folder)
        {
            try
            {
                while (!string.IsNullOrEmpty(folder) && Directory.Exists(folder) && Directory.GetFileSystemEntries(folder).Length == 0)
                {
                    Directory.Delete(folder);
                    folder = Path.GetDirectoryName(folder);
                }
            }
            catch (IOException)
            {
                // still in use or not empty after all: leave it
            }
        }
    }
}
