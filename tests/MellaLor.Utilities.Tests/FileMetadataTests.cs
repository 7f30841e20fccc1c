using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.Services;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class FileMetadataTests
    {
        [Fact]
        public void StubFiles_ComparesTheFileWithItsStubStream()
        {
            var file = Path.Combine(TestEnv.NewFolder(), "brief.docx");
            File.WriteAllText(file, "hello");
            Assert.False(StubFiles.IsStubFile(file));
            Assert.Throws<Exception>(() => StubFiles.HasChanged(file));

            // The stream holds the MD5 (upper-case hex) on line one and the size on line two.
            string hash;
            using (var md5 = MD5.Create())
                hash = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes("hello"))).Replace("-", "");
            File.WriteAllLines(file + ":StubFile", new[] { hash, "5" });
            Assert.True(StubFiles.IsStubFile(file));
            Assert.False(StubFiles.HasChanged(file));

            File.WriteAllText(file, "jello");
            Assert.True(StubFiles.HasChanged(file));
            File.WriteAllText(file, "hello!");
            Assert.True(StubFiles.HasChanged(file));
        }

        [Fact]
        public void FolderINI_WritesReadsAndDeletesTheFolderType()
        {
            var folder = Path.Combine(TestEnv.NewFolder(), "Recent");
            FolderINI.CreateNSEDirectoryIfNotExists(folder, MetaDataTypes.AllowDrop);
            Assert.True(Directory.Exists(folder));
            Assert.Empty(Directory.GetFiles(folder));
            Assert.Equal(MetaDataTypes.AllowDrop, FolderINI.GetMetaDataType(folder));

            FolderINI.CreateNSEDirectoryIfNotExists(folder, MetaDataTypes.Recent);
            var marker = Assert.Single(Directory.GetFiles(folder));
            Assert.True(FolderINI.IsFolderMetadataFile(marker));
            Assert.Equal(MetaDataTypes.Recent, FolderINI.GetMetaDataType(folder));

            // A shorter value replaces the longer one completely.
            FolderINI.CreateNSEDirectoryIfNotExists(folder, MetaDataTypes.Matter);
            Assert.Equal("<MetaDataType>21</MetaDataType>", File.ReadAllText(marker));
            Assert.Equal(MetaDataTypes.Matter, FolderINI.GetMetaDataType(folder));

            File.WriteAllText(marker, "damaged");
            Assert.Equal(MetaDataTypes.None, FolderINI.GetMetaDataType(folder));

            File.WriteAllText(Path.Combine(folder, "note.txt"), "x");
            Assert.True(FolderINI.TryDeleteNSEDirectory(folder));
            Assert.False(Directory.Exists(folder));
        }
    }
}
