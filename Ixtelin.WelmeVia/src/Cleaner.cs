using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace Ixtelin.WelmeVia
{
    public class Cleaner : ICleaner
    {
        readonly IInstallFilePathFactory installFilePathFactory;

        public Cleaner( IInstallFilePathFactory installFilePathFactory )
        {
            this.installFilePathFactory = installFilePathFactory;
        }

        public void CleanUp()
        {
            // Case-insensitive so that a file reached through more than one of the folders is
            // listed only once.
            HashSet<string> filesToClean = new HashSet<string>( StringComparer.CurrentCultureIgnoreCase );

            // CodeBase is a URI, and UriBuilder.Path keeps escapes such as %20, so it is unescaped
            // before being used as a directory path.
            UriBuilder uri = new UriBuilder( Assembly.GetExecutingAssembly().CodeBase );
            string executingAssemblyPath = Path.GetDirectoryName( Uri.UnescapeDataString( uri.Path ) );
            if( !string.IsNullOrEmpty( executingAssemblyPath ) )
            {
                IEnumerable<string> executingAssemblyFiles = Directory.EnumerateFiles( executingAssemblyPath, "*.*", SearchOption.AllDirectories );
                foreach( string file in executingAssemblyFiles )
                {
                    filesToClean.Add( file );
                }
            }

            string installerApplicationFolder = this.installFilePathFactory.GetInstallerApplicationFolder();
            // The installer folder is skipped when it matches the executing assembly's folder,
            // since those files are already listed.
            if( ( !string.IsNullOrEmpty( installerApplicationFolder ) ) &&
                ( !installerApplicationFolder.Equals( executingAssemblyPath, StringComparison.CurrentCultureIgnoreCase ) ) )
            {
                IEnumerable<string> installerFiles = Directory.EnumerateFiles( installerApplicationFolder, "*.*", SearchOption.AllDirectories );
                foreach( string file in installerFiles )
                {
                    filesToClean.Add( file );
                }
            }

            string downloadFolder = this.installFilePathFactory.GetDownloadFolder();
            if( !string.IsNullOrEmpty( downloadFolder ) )
            {
                IEnumerable<string> files = Directory.EnumerateFiles( downloadFolder, "*.*", SearchOption.AllDirectories );
                foreach( string file in files )
                {
                    filesToClean.Add( file );
                }
            }

            string tempPath = Path.GetTempPath();
            string datafilePath = Path.Combine( tempPath, "DalveLioFiles.xml" );
            // FileMode.OpenOrCreate does not truncate, so an older, longer list is deleted first
            // to keep stale XML from trailing the new one.
            if( File.Exists( datafilePath ) )
            {
                File.Delete( datafilePath );
            }

            XmlSerializer dataSerializer = new XmlSerializer( typeof( List<string> ) );
            using( Stream dataStream = new FileStream( datafilePath, FileMode.OpenOrCreate ) )
            {
                dataSerializer.Serialize( dataStream, filesToClean.ToList() );
            }

            string cleanPath = this.CopyCleanerToTemp();

            // "choice /T 3 /D Y" waits three seconds and answers Y by itself, so the cleaner
            // starts about three seconds after cmd, with the list file as its argument.
            string args = string.Format( "/C choice /C Y /N /D Y /T 3 & \"{0}\" \"{1}\"", cleanPath, datafilePath );
            Process process = new Process()
            {
                StartInfo =
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardInput = true,
                    RedirectStandardError = true,
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    FileName = "cmd.exe",
                    Arguments = args
                }
            };

            // The process is not waited on, so CleanUp returns right away.
            process.Start();
        }

        /// <summary>
        /// Always returns the fixed temp path, even when the resource is not found and nothing is
        /// written there.
        /// </summary>
        private string CopyCleanerToTemp()
        {
            string tempPath = Path.GetTempPath();
            string cleanPath = Path.Combine( tempPath, "DalveLioCleaner.exe" );
            string resourceName = "Ixtelin.WelmeVia.Resources.DalveLioCleaner.exe";
            using( Stream resourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream( resourceName ) )
            {
                // GetManifestResourceStream returns null when no resource has this name.
                if( resourceStream != Stream.Null && resourceStream != null )
                {
                    byte[] resourceBytes = new byte[resourceStream.Length];
                    resourceStream.Read( resourceBytes, 0, resourceBytes.Length );

                    using( Stream tempStream = new FileStream( cleanPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite ) )
                    {
                        using( BinaryWriter writer = new BinaryWriter( tempStream ) )
                        {
                            writer.Write( resourceBytes );
                            writer.Flush();
                        }
                    }
                }
            }

            return cleanPath;
        }
    }
}
