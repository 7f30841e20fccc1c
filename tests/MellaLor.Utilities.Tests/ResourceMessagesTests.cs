using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.Resources.Exception;
using MellaLor.Utilities.UI;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class ResourceMessagesTests
    {
        public ResourceMessagesTests()
        {
            // Only the texts shipped and those the tests store in the temp data folder count.
            Assert.True(Directory.Exists(TestEnv.Root));
            ResourceMessagesManager.Instance().Refresh();
        }

        /// <summary>Every key the parts ask for (read from their sources) has a shipped text, and every shipped text formats.</summary>
        [Fact]
        public void EveryKeyTheCodeAsksFor_HasAShippedTextThatFormats()
        {
            var shipped = new List<string>();
            using (var stream = typeof(Context).Assembly.GetManifestResourceStream("MellaLor.Utilities.ResourceMessages.txt"))
            using (var reader = new StreamReader(stream))
                shipped.AddRange(reader.ReadToEnd().Split('\n').Where(l => l.Contains(" = ") && !l.StartsWith("#"))
                                       .Select(l => l.Substring(0, l.IndexOf(" = ", StringComparison.Ordinal)).Trim()));
            var asked = Directory.GetFiles(RepoRoot(), "*.cs", SearchOption.AllDirectories)
                                 .Where(f => !f.Contains(Path.DirectorySeparatorChar + "tests" + Path.DirectorySeparatorChar))
                                 .SelectMany(f => Regex.Matches(File.ReadAllText(f), "GetResourceTranslation\\(\"([^\"]+)\"\\)").Cast<Match>())
                                 .Select(m => m.Groups[1].Value).Distinct().ToList();
            Assert.True(asked.Count > 100);

            var args = Enumerable.Range(0, 10).Select(i => (object)("arg" + i)).ToArray();
            foreach (var key in shipped.Concat(asked))
            {
                var text = Context.ResourceManager.GetResourceTranslation(key);
                Assert.True(text != key, "no text for " + key);
                string.Format(text, args);
            }
        }

        private static string RepoRoot([CallerFilePath] string sourceFile = "")
        {
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(sourceFile), "..", ".."));
        }

        [Fact]
        public void Placeholders_AreFilledInTheCallersOrder()
        {
            Assert.Equal("You do not have permission to move these items." + Environment.NewLine + "Please contact your administrator.",
                         UserMessages.PermissionError(FileAction.Move, true));
            Assert.Equal("The file a.pdf was not found in Orion and has been removed.", UserMessages.FileDownloadFileNotFound("a.pdf", "Orion"));
            Assert.Equal("Names cannot contain the following characters: : *", UserMessages.InvalidFileSystemCharacters(new[] { ':', '\0', '*' }));
            Assert.Equal("No.Such.Key", Context.ResourceManager.GetResourceTranslation("No.Such.Key"));
        }

        [Fact]
        public void TextsFromTheService_TakePrecedenceOverTheShippedOnes()
        {
            const string key = "DAV.Utilities.UserMessages.UploadError";
            var manager = ResourceMessagesManager.Instance();
            var path = FolderLocations.ResourceFilePath;
            Assert.StartsWith(TestEnv.Root, path);
            try
            {
                using (var writer = new ResXResourceWriter(path))
                    writer.AddResource(key, "Hochladen fehlgeschlagen.");
                manager.Refresh();

                Assert.Equal("Hochladen fehlgeschlagen.", manager.GetResourceTranslation(key));
                var items = manager.GetResources(new[] { key, "DAV.Utilities.UserMessages.ReadOnlyError", "No.Such.Key" }, true).ToList();
                Assert.Equal(new[] { false, true }, items.Select(i => i.IsFallback));
                Assert.Single(manager.GetResources(new[] { key, "DAV.Utilities.UserMessages.ReadOnlyError" }, false));
                Assert.Throws<ResourcesNotFoundException>(() => manager.GetResources(new[] { "No.Such.Key" }, true));
            }
            finally
            {
                File.Delete(path);
                manager.Refresh();
            }
            Assert.Equal("The file could not be uploaded.", manager.GetResourceTranslation(key));
        }
    }
}
