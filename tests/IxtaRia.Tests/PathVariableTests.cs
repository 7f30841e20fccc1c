using System.IO;
using Microsoft.Win32;
using Xunit;

namespace IxtaRia.Tests
{
    /// <summary>
    /// Under Mono the machine Path is the Path value of the Session Manager environment key in
    /// Mono's machine registry. No Outlook is registered there, so the x86 folders are chosen.
    /// </summary>
    public class PathVariableTests : IxtaRiaTestBase
    {
        private const string InitialPath = "/usr/local/bin;/usr/bin";
        private readonly string _installDir;

        public PathVariableTests()
        {
            _installDir = Path.Combine(Root, "MellaLor");
            using (var key = Registry.LocalMachine.CreateSubKey(MachineEnvironmentKeyPath))
            {
                key.SetValue("Path", InitialPath, RegistryValueKind.ExpandString);
            }
        }

        [Theory]
        [InlineData("-AddMapiToPathVariable", @"bin\x86")]
        [InlineData("-AddMapiToPathVariableDevBox", "x86")]
        public void AddMapiToPathVariable_AppendsTheFolderOnceToTheMachinePath(string @switch, string subFolder)
        {
            var expected = InitialPath + ";" + Path.Combine(_installDir.ToLowerInvariant(), subFolder);

            Assert.Equal(0, Run(@switch, _installDir));
            Assert.Equal(expected, MachinePath());

            // Already there: nothing is added.
            Assert.Equal(0, Run(@switch, _installDir));
            Assert.Equal(expected, MachinePath());
        }

        [Theory]
        [InlineData("-AddMapiToPathVariable", "-RemoveMapiFromPathVariable")]
        [InlineData("-AddMapiToPathVariableDevBox", "-RemoveMapiFromPathVariableDevBox")]
        public void RemoveMapiFromPathVariable_TakesTheFolderOutOfTheMachinePath(string addSwitch, string removeSwitch)
        {
            Assert.Equal(0, Run(addSwitch, _installDir));

            Assert.Equal(0, Run(removeSwitch, _installDir));

            Assert.Equal(InitialPath, MachinePath());
        }

        [Theory]
        [InlineData("-addmapitopathvariable", -1)]
        [InlineData("-addmapitopathvariabledevbox", -1)]
        [InlineData("-removemapifrompathvariable", 0)]
        [InlineData("-removemapifrompathvariabledevbox", -1)]
        public void PathSwitch_WithoutTheInstallFolder_ChangesNothingAndReturnsTheSwitchesCode(string @switch, int expectedCode)
        {
            Assert.Equal(expectedCode, Run(@switch));

            Assert.Contains("IndexOutOfRangeException", Output);
            Assert.Equal(InitialPath, MachinePath());
        }

        private static string MachinePath()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(MachineEnvironmentKeyPath))
            {
                return (string)key.GetValue("Path", null, RegistryValueOptions.DoNotExpandEnvironmentNames);
            }
        }
    }
}
