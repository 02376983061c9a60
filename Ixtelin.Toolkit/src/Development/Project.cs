/*
 * Reads an MSBuild project file with LINQ to XML into a name, the directory that holds the file,
 * and a flat array of references. The constructor runs Load once. The name comes from the first
 * PropertyGroup that has an AssemblyName. Each ItemGroup is scanned for Reference items and for
 * ProjectReference items, and relative paths are resolved against the project file's directory. A
 * Reference with a HintPath becomes a FileReference; one without becomes a SystemReference.
 * GetProjectDirectoryPath walks up from a file to the nearest folder that holds a .csproj, and
 * ProjectFactory uses it to find the project that owns a file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Ixtelin.Toolkit.Development
{
    public class Project
    {
        string _name;
        string _directoryPath;
        /// <summary>
        /// Filled at the end of Load; the References getter turns a null here into an empty array.
        /// </summary>
        Reference[] _references;

        public Project(string configPath)
        {
            Load(configPath);
        }


        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }

        public string DirectoryPath
        {
            get
            {
                return _directoryPath;
            }
            set
            {
                _directoryPath = value;
            }
        }

        public Reference[] References
        {
            get
            {
                return _references ?? new Reference[0];
            }
        }



        /// <summary>
        /// The argument is treated as a file path: the search starts at its directory and climbs to
        /// the root. For "a\b\c.cs" it checks "a\b", then "a", and returns the first folder holding
        /// any .csproj, or null when none does.
        /// </summary>
        public static string GetProjectDirectoryPath(string path)
        {
            var filedir = Path.GetDirectoryName(path);
            for (var dir = new DirectoryInfo(filedir); dir != null; dir = dir.Parent)
            {
                foreach (var f in dir.EnumerateFiles())
                {
                    if (string.Equals(f.Extension, ".csproj", StringComparison.InvariantCultureIgnoreCase))
                    {
                        return dir.FullName;
                    }
                }
            }

            return null;
        }



        /// <summary>
        /// Matches names exactly and case-sensitively, returns the first match in file order, and
        /// returns null if nothing was loaded or no reference matches.
        /// </summary>
        public Reference GetReference(string name)
        {
            if (_references == null)
                return null;

            foreach (Reference p in _references)
            {
                if (p.Name == name)
                {
                    return p;
                }
            }

            return null;
        }



        void Load(string configPath)
        {
            var dir = Path.GetDirectoryName(configPath);
            _directoryPath = dir;
            // XDocument.Load throws on a missing or malformed file, so the constructor fails as
            // well.
            var doc = XDocument.Load(configPath);
            // Element names are built with the root's namespace, so lookups work whether or not
            // the project declares the MSBuild XML namespace.
            var nsp = doc.Root.Name.Namespace;

            var propGrps = doc.Root.Elements(nsp + "PropertyGroup");
            foreach (var propGrp in propGrps)
            {
                // The first PropertyGroup that has an AssemblyName wins; if no group has one,
                // _name stays null.
                var asmName = propGrp.Element(nsp + "AssemblyName");
                if (asmName != null)
                {
                    _name = asmName.Value;
                    break;
                }
            }

            List<Reference> refs = new List<Reference>();





            var itemGrps = doc.Root.Elements(nsp + "ItemGroup");
            foreach (var itemGrp in itemGrps)
            {
                if (!itemGrp.HasElements)
                    continue;

                // Both checks run on every group, so a group that mixes Reference and
                // ProjectReference items is handled by both branches.
                if (itemGrp.Element(nsp + "Reference") != null)
                {
                    var sysRefElems = itemGrp.Elements(nsp + "Reference");
                    foreach (var sysRefElem in sysRefElems)
                    {
                        var includeAttr = sysRefElem.Attribute("Include");
                        if (includeAttr == null)
                            continue;

                        var includeAttrVal = includeAttr.Value;
                        var refName = includeAttrVal.Split(new char[] { ',' })[0];

                        var hintPath = sysRefElem.Element(nsp + "HintPath");
                        if (hintPath != null)
                        {
                            // A relative HintPath is combined with the project directory and
                            // normalized, so "..\lib\x.dll" becomes an absolute path. Path.Combine
                            // keeps an absolute HintPath unchanged. An empty HintPath element
                            // still produces a FileReference, with an empty path.
                            string hintVal = (!string.IsNullOrEmpty(hintPath.Value)) ? Path.Combine(dir, hintPath.Value) : string.Empty;
                            if (hintVal.Length > 0)
                                hintVal = Path.GetFullPath(hintVal);
                            var refFile = new FileReference(refName, hintVal);
                            refs.Add(refFile);
                        }
                        else
                        {
                            SystemReference sysRef = new SystemReference(refName);
                            refs.Add(sysRef);
                        }

                    }
                }

                if (itemGrp.Element(nsp + "ProjectReference") != null)
                {
                    // Every child element of the group is visited here; those without a Name child
                    // or an Include attribute are skipped.
                    var projRefElems = itemGrp.Elements();
                    foreach (var projRefElem in projRefElems)
                    {
                        var nameElem = projRefElem.Element(nsp + "Name");
                        if (nameElem == null)
                            continue;

                        var includeAttr = projRefElem.Attribute("Include");
                        if (includeAttr == null)
                            continue;

                        // The stored location is the referenced project's folder, not its .csproj
                        // file. For example, "..\Lib\Lib.csproj" becomes the full path of
                        // "..\Lib".
                        var projPath = Path.Combine(dir, includeAttr.Value);
                        var projDir = Path.GetDirectoryName(projPath);
                        projDir = Path.GetFullPath(projDir);
                        ProjectReference projRef = new ProjectReference(nameElem.Value, projDir);

                        refs.Add(projRef);
                    }
                }

            }

            // Assigned only after both scans finish, so an exception partway through leaves the
            // field null.
            _references = refs.ToArray();
        }
    }
}
