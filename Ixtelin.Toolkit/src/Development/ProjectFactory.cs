/*
 * Caches Project instances by lower-cased project file path, so each file is parsed once and
 * repeated loads return the same object for the rest of the process. GetProject finds the project
 * that owns a given file: it climbs to the nearest folder that contains a .csproj, picks a .csproj
 * there, and loads it through the same cache. It returns null when no project folder is found.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Ixtelin.Toolkit.Development
{
    public static class ProjectFactory
    {

        /// <summary>
        /// The cache is never evicted, so later changes to a project file are not seen by Load.
        /// </summary>
        static Dictionary<string, Project> _projectCache = new Dictionary<string, Project>();
        public static Project Load(string projConfigFile)
        {
            // Only the cache key is lower-cased; Project loads the path as given.
            var key = projConfigFile.ToLowerInvariant();
            if (_projectCache.ContainsKey(key))
            {
                return _projectCache[key];
            }
            else
            {
                var project = new Project(projConfigFile);
                // The entry is stored only after the constructor succeeds, so a file that failed
                // to parse is retried on the next call.
                _projectCache[key] = project;
                return project;
            }
        }

        public static Project GetProject(string projectInnerPath)
        {
            if (string.IsNullOrEmpty(projectInnerPath))
                throw new ArgumentException("projectInnerPath can not be null or empty");

            // Because the directory is taken from the argument, passing a folder path starts the
            // search at that folder's parent.
            var projDir = Project.GetProjectDirectoryPath(projectInnerPath);
            if (string.IsNullOrEmpty(projDir))
            {
                return null;
            }

            string projPath = null;
            DirectoryInfo dir = new DirectoryInfo(projDir);
            // When a folder holds several .csproj files, the first one enumerated is used, and
            // EnumerateFiles does not guarantee any order.
            foreach (var f in dir.EnumerateFiles())
            {
                if (string.Equals(f.Extension, ".csproj", StringComparison.InvariantCultureIgnoreCase))
                {
                    projPath = f.FullName;
                    break;
                }
            }

            if (string.IsNullOrEmpty(projPath))
            {
                return null;
            }
            return ProjectFactory.Load(projPath);
        }
    }
}
