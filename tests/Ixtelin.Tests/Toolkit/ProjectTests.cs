using System;
using System.IO;
using System.Linq;
using Ixtelin.Toolkit.Development;
using Xunit;

namespace Ixtelin.Tests.Toolkit
{
    public class ProjectTests : IDisposable
    {
        // Mixed case on purpose: the file system here tells case apart.
        private readonly string _root = Path.Combine(Path.GetTempPath(), "Ixtelin-Proj-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        private string WriteProject()
        {
            // Views is created, but Main.xaml never is, so the lookup starts from a path with no
            // file.
            var dir = Path.Combine(_root, "App", "Src");
            Directory.CreateDirectory(Path.Combine(dir, "Views"));
            var path = Path.Combine(_root, "App", "App.csproj");
            // The assembly name, My.App, differs from the file name, App, so the test can tell
            // which one is read.
            File.WriteAllText(path,
@"<Project ToolsVersion=""15.0"" xmlns=""http://schemas.microsoft.com/developer/msbuild/2003"">
  <PropertyGroup><OutputType>WinExe</OutputType></PropertyGroup>
  <PropertyGroup><AssemblyName>My.App</AssemblyName></PropertyGroup>
  <ItemGroup>
    <Reference Include=""System.Xml, Version=4.0.0.0"" />
    <Reference Include=""Lib.Controls, Version=1.0.0.0""><HintPath>..\Libs\Lib.Controls.dll</HintPath></Reference>
  </ItemGroup>
  <ItemGroup>
    <ProjectReference Include=""..\Core\Core.csproj""><Name>Core</Name></ProjectReference>
  </ItemGroup>
</Project>");
            return path;
        }

        [Fact]
        public void GetProject_FromAFileInside_ReadsNameAndReferences()
        {
            var path = WriteProject();

            var project = ProjectFactory.GetProject(Path.Combine(_root, "App", "Src", "Views", "Main.xaml"));

            Assert.Equal("My.App", project.Name);
            Assert.Equal(Path.Combine(_root, "App"), project.DirectoryPath);
            // References come in file order, with only the name kept from the Include value.
            Assert.Equal(new[] { "System.Xml", "Lib.Controls", "Core" }, project.References.Select(p => p.Name));
            Assert.Equal(ReferenceCategories.System, project.GetReference("System.Xml").Category);
            // The hint path is relative to the project folder: App/../Libs resolves to Libs under
            // the root.
            Assert.Equal(Path.Combine(_root, "Libs"), ((FileReference)project.GetReference("Lib.Controls")).DirectoryPath);
            Assert.Equal(Path.Combine(_root, "Core"), ((ProjectReference)project.GetReference("Core")).ProjectDirectoryPath);
        }

        [Fact]
        public void Load_KeepsThePathsCaseAndSharesOneProjectPerPathIgnoringCase()
        {
            var path = WriteProject();

            var project = ProjectFactory.Load(path);

            Assert.Equal(Path.Combine(_root, "App"), project.DirectoryPath);
            // The same path in another case gives the same instance, while the stored path keeps
            // its original case.
            Assert.Same(project, ProjectFactory.Load(path.ToUpperInvariant()));
        }

        [Fact]
        public void GetProject_WithoutProjectFileAbove_ReturnsNull()
        {
            // There is no project file in this folder or the root above it, so the lookup finds
            // none.
            var dir = Path.Combine(_root, "Loose");
            Directory.CreateDirectory(dir);

            Assert.Null(ProjectFactory.GetProject(Path.Combine(dir, "file.png")));
        }
    }
}
