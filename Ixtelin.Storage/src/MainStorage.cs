using System;
using System.Collections.Generic;
using System.IO;
using System.Net.NetworkInformation;
using Ixtelin.Emily.Common;

namespace Ixtelin.Storage
{
    /// <summary>
    /// Per-project persistent user data: each named item is a DataContract XML file in
    /// DataFolder (DataRoot\&lt;project name&gt;), kept in memory once read.
    /// </summary>
    public class MainStorage : Singleton<MainStorage>
    {
        private readonly Dictionary<string, object> _userData = new Dictionary<string, object>();
        private readonly object _lock = new object();

        public MainStorage()
        {
            DataRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Ixtelin", "UpdateManager");
            Project = Storage_Project.UNKNOWN;
        }

        /// <summary>Folder that holds one data folder per project.</summary>
        public string DataRoot { get; set; }

        public Storage_Project Project { get; private set; }

        public string ProjectName
        {
            get { return ProjectNameString(Project); }
        }

        public string DataFolder
        {
            get { return Path.Combine(DataRoot, ProjectName); }
        }

        /// <summary>True when a network interface other than loopback is up.</summary>
        public bool NetworkIsUp
        {
            get
            {
                try
                {
                    return NetworkInterface.GetIsNetworkAvailable();
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Selects the project whose data is read and written; what was read before is dropped.
        /// </summary>
        public void Initialize(Storage_Project project)
        {
            lock (_lock)
            {
                Project = project;
                _userData.Clear();
            }
        }

        /// <summary>The project's name for its log and data folder.</summary>
        public string ProjectNameString(Storage_Project project)
        {
            switch (project)
            {
                case Storage_Project.SETUP_FACTORY:
                    return "SetupFactory";
                case Storage_Project.UNKNOWN:
                    return "Unknown";
                default:
                    return project.ToString();
            }
        }

        /// <summary>The named item, read from its file the first time; null when there is none.</summary>
        public T GetUserData<T>(string name) where T : class
        {
            lock (_lock)
            {
                object value;
                if (!_userData.TryGetValue(name, out value))
                {
                    value = Util.LoadFromXML<T>(UserDataFile(name));
                    _userData[name] = value;
                }
                return value as T;
            }
        }

        /// <summary>
        /// Keeps the item in memory and writes it to its file; with persist false (or a null
        /// value) its file is removed instead, so it lasts only for this run.
        /// </summary>
        public void SetUserData(string name, object value, bool persist = true)
        {
            lock (_lock)
            {
                _userData[name] = value;
                string file = UserDataFile(name);
                if (value != null && persist)
                {
                    Directory.CreateDirectory(DataFolder);
                    File.WriteAllText(file, Util.GetDataContractAsXmlString(value));
                }
                else if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
        }

        private string UserDataFile(string name)
        {
            return Path.Combine(DataFolder, name + ".xml");
        }
    }
}
