using System;
using System.IO;
using System.Linq;
using Xunit;

namespace IxtaRia.Tests
{
    public class MapiServiceSectionsTests : IxtaRiaTestBase
    {
        private readonly string[] _folders;
        private readonly string _system32File;

        public MapiServiceSectionsTests()
        {
            Environment.SetEnvironmentVariable("WINDIR", Path.Combine(Root, "Windows"));
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "Program Files"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(Root, "Program Files (x86)"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "AppData", "Local"));

            _folders = new[]
            {
                Path.Combine(Root, "Windows", "SysWOW64"),
                Path.Combine(Root, "Windows", "System32"),
                Path.Combine(Root, "Program Files (x86)", "Common Files", "System", "MSMAPI", "1033"),
                Path.Combine(Root, "AppData", "Local", "Microsoft", "Outlook"),
            };
            foreach (var folder in _folders)
            {
                Directory.CreateDirectory(folder);
            }

            // Only System32 has a file already, with another service and a MELLALOR entry of its own.
            _system32File = Path.Combine(_folders[1], "mapisvc.inf");
            File.WriteAllText(_system32File, "[Services]\r\nMSEMS=Microsoft Exchange Server\r\nMELLALOR=Kept as it is\r\n\r\n[MSEMS]\r\nPR_DISPLAY_NAME=Microsoft Exchange Server\r\n");
        }

        [Fact]
        public void AddMapiServiceSections_WritesTheSectionsIntoTheFileOfEveryFolder()
        {
            Assert.Equal(0, Run("-AddMapiServiceSections"));

            foreach (var file in _folders.Select(folder => Path.Combine(folder, "mapisvc.inf")))
            {
                var text = File.ReadAllText(file);
                Assert.Contains("[MELLALOR]\r\nPR_DISPLAY_NAME=MellaLor MAPI Store Provider\r\nPR_SERVICE_DLL_NAME=PAMSP.DLL\r\n", text);
                Assert.Contains("Providers=MELLALOR_P\r\n", text);
                Assert.Contains("[MELLALOR_P]\r\nPR_RESOURCE_TYPE=MAPI_STORE_PROVIDER\r\nPR_PROVIDER_DLL_NAME=PAMSP.DLL\r\n", text);
            }

            // A created file gets an empty [MAPI] ServiceOrder and the Services entry.
            Assert.StartsWith("[MAPI]\r\nServiceOrder=\r\n[Services]\r\nMELLALOR=MellaLor MAPI Store Provider\r\n", File.ReadAllText(Path.Combine(_folders[0], "mapisvc.inf")));
            // An existing Services entry is left as it is; the other service stays.
            Assert.StartsWith("[Services]\r\nMSEMS=Microsoft Exchange Server\r\nMELLALOR=Kept as it is\r\n\r\n[MSEMS]\r\n", File.ReadAllText(_system32File));
        }

        [Fact]
        public void RemoveMapiServiceSections_RemovesTheSectionsAndTheServicesEntry()
        {
            Assert.Equal(0, Run("-addmapiservicesections"));

            Assert.Equal(0, Run("-removemapiservicesections"));

            foreach (var file in _folders.Select(folder => Path.Combine(folder, "mapisvc.inf")))
            {
                Assert.DoesNotContain("MELLALOR", File.ReadAllText(file));
            }

            Assert.Equal("[Services]\r\nMSEMS=Microsoft Exchange Server\r\n\r\n[MSEMS]\r\nPR_DISPLAY_NAME=Microsoft Exchange Server\r\n", File.ReadAllText(_system32File));
        }
    }
}
