using System;
using System.IO;
using System.Text;
using Ixtelin.Language;
using Ixtelin.Toolkit.Controls;
using Ixtelin.Toolkit.Language;
using Xunit;

namespace Ixtelin.Tests.Toolkit
{
    // LanguageService is static: every test here initialises it afresh, and they run one at a time.
    public class LanguageServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and deletes only
        /// that one.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "ixtelin-lang-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_root)) Directory.Delete(_root, true);
        }

        /// <summary>
        /// Returns the folder, not the file. The file name may hold a subfolder, which is created
        /// first.
        /// </summary>
        private string WriteTexts(string folder, string file, params string[] lines)
        {
            var dir = Path.Combine(_root, folder);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(dir, file)));
            File.WriteAllLines(Path.Combine(dir, file), lines, Encoding.UTF8);
            return dir;
        }

        [Fact]
        public void GetText_FromFolderOfTexts_FormatsParametersThenAppliesCase()
        {
            // Lines starting with # are skipped. "Sum=a=b" splits at the first '=', giving the
            // value "a=b".
            var dir = WriteTexts("Texts", "en-US.txt", "# greeting", "Hello=Hello {0}, you have {1} new messages", "Sum=a=b");
            WriteTexts("Texts", "de.txt", "Hello=Hallo {0}, du hast {1} neue Nachrichten");

            LanguageService.Initialize(dir, LanguageLocateModes.File);
            LanguageService.SetLanguageTag("en-US");

            Assert.Equal("Hello Ann, you have 3 new messages", LanguageService.GetText("Hello", new object[] { "Ann", 3 }));
            // Only {0} is filled and {1} stays as written. The case is applied after formatting,
            // so "ann" comes out as "ANN".
            Assert.Equal("HELLO ANN, YOU HAVE {1} NEW MESSAGES", LanguageService.GetText("Hello", TextCases.Upper, "ann"));
            // With no parameters the placeholders are kept as they are.
            Assert.Equal("Hello {0}, You Have {1} New Messages", LanguageService.GetText("Hello", TextCases.Title));
            Assert.Equal("a=b", LanguageService.GetText("Sum"));
            Assert.Null(LanguageService.GetText("Missing"));
        }

        [Fact]
        public void SetLanguageTag_SwitchesTextsFallsBackToParentLanguageAndRaisesOnce()
        {
            var dir = WriteTexts("Texts", "en-US.txt", "Ok=OK");
            WriteTexts("Texts", "de.txt", "Ok=Gut");
            LanguageService.Initialize(dir, LanguageLocateModes.File);
            LanguageService.SetLanguageTag("en-US");
            var changes = new StringBuilder();
            LanguageService.Resource.LanguageChanged += (s, e) => changes.Append(e.OldLanguageTag + ">" + e.NewLanguageTag + ";");

            // de-AT has no file of its own but is supported through its parent, de.
            Assert.True(LanguageService.IsSupported("de-AT"));
            Assert.False(LanguageService.IsContains("de-AT"));
            LanguageService.SetLanguageTag("de-AT");
            // de-AT already resolved to de, so setting de raises no second event.
            LanguageService.SetLanguageTag("de");

            Assert.Equal("Gut", LanguageService.GetText("Ok"));
            Assert.Equal("de", LanguageService.Resource.CurrentLanguageTag);
            Assert.Equal("en-US>de;", changes.ToString());

            Assert.False(LanguageService.IsSupported("fr"));
            // An unsupported tag throws and leaves the current language in place.
            Assert.Throws<NotSupportedException>(() => LanguageService.SetLanguageTag("fr"));
            Assert.Equal("Gut", LanguageService.GetText("Ok"));
        }

        [Fact]
        public void Resources_AreFoundByFolderNameAndFolderModeMergesFiles()
        {
            var main = WriteTexts("Main", "en.txt", "Title=Main");
            // Folder mode merges every file under en. Two appears in both files, and the value
            // from b.txt is expected.
            var extra = WriteTexts("Extra", Path.Combine("en", "a.txt"), "One=1", "Two=2");
            WriteTexts("Extra", Path.Combine("en", "b.txt"), "Two=two");

            LanguageService.Initialize(main, LanguageLocateModes.File);
            LanguageService.AddLanguageResource(new DefaultLanguageResource(extra, LanguageLocateModes.Folder));
            LanguageService.SetLanguageTag("en");

            Assert.Equal("Main", LanguageService.GetText("Title"));
            // The resource is looked up by its folder name, written here in lower case.
            Assert.Equal("two", LanguageService.GetText("extra", "Two", TextCases.Orginal));
            Assert.Null(LanguageService.GetText("Other", "Title", TextCases.Orginal));
            // Adding the same folder a second time throws.
            Assert.Throws<ApplicationException>(() => LanguageService.AddLanguageResource(new DefaultLanguageResource(extra, LanguageLocateModes.Folder)));
        }
    }
}
