using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace Ixtelin.Emily.Common
{
    public static class Util
    {
        /// <summary>
        /// Full path of the running program's file. Under Mono the process's main module is mono
        /// itself, so the entry assembly's location comes first.
        /// </summary>
        public static string GetProcessExeName()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null && !string.IsNullOrEmpty(entry.Location))
            {
                return entry.Location;
            }
            return Process.GetCurrentProcess().MainModule.FileName;
        }

        /// <summary>
        /// Reads a DataContract object from an XML file; null when the file is missing or unreadable.
        /// </summary>
        public static T LoadFromXML<T>(string path) where T : class
        {
            try
            {
                if (string.IsNullOrEmpty(path) || !File.Exists(path))
                {
                    return null;
                }
                using (FileStream stream = File.OpenRead(path))
                using (XmlReader reader = XmlReader.Create(stream))
                {
                    return new DataContractSerializer(typeof(T)).ReadObject(reader) as T;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The object as DataContract XML, without an XML declaration (a string is UTF-16, the file
        /// it is written to usually UTF-8).
        /// </summary>
        public static string GetDataContractAsXmlString(object obj)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = true };
            using (XmlWriter writer = XmlWriter.Create(sb, settings))
            {
                new DataContractSerializer(obj.GetType()).WriteObject(writer, obj);
            }
            return sb.ToString();
        }
    }
}
