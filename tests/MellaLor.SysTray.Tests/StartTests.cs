using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using MellaLor.SysTray.UI;
using MellaLor.Utilities.Data;
using Xunit;

namespace MellaLor.SysTray.Tests
{
    /// <summary>
    /// Process start: one tray per user, and the poll that announces components gone offline.
    /// </summary>
    public class StartTests : TrayTest
    {
        private static string LockFile => Path.Combine(Path.GetTempPath(), "MellaLor.SysTray." + Environment.UserName + ".lock");

        private static bool LockIsHeldElsewhere()
        {
            using (var file = new FileStream(LockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
            {
                try
                {
                    file.Lock(0, 1);
                    file.Unlock(0, 1);
                    return false;
                }
                catch (IOException)
                {
                    return true;
                }
            }
        }

        private static Process StartTray()
        {
            var exe = typeof(SysTrayForm).Assembly.Location;
            var work = Path.Combine(Path.GetTempPath(), "MellaLor.SysTray.Tests.run");
            Directory.CreateDirectory(work);
            return Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" -watchdog")
            {
                WorkingDirectory = work,
                UseShellExecute = false
            });
        }

        [Fact]
        public void ASecondCopy_ExitsAtOnceWhileTheFirstRuns()
        {
            Assert.False(LockIsHeldElsewhere(), "another tray is running");
            var first = StartTray();
            try
            {
                Tray.WaitFor(LockIsHeldElsewhere, 30);

                using (var second = StartTray())
                {
                    Assert.True(second.WaitForExit(30000), "the second copy kept running");
                    Assert.Equal(0, second.ExitCode);
                }
                Assert.False(first.HasExited);
            }
            finally
            {
                if (!first.HasExited)
                {
                    first.Kill();
                    first.WaitForExit(10000);
                }
                first.Dispose();
            }
        }

        [Fact]
        public void TheOfflinePoll_ShowsTheUnannouncedComponents_AndMarksThemDisplayed()
        {
            var states = new GlobalDb().CommunicationStates;
            states.Insert(CommunicationState.JabberConnectionStatus.Disconnected, DateTime.Now);
            var rows = states.GetUnAnnounced();
            Assert.NotEmpty(rows);

            var program = typeof(SysTrayForm).Assembly.GetType("MellaLor.SysTray.UI.Program");
            program.GetField("_form", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, Form);
            try
            {
                program.GetMethod("OnTimedEvent", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { null, null });

                var box = Tray.OpenForm<ComponentBox>();
                Assert.NotNull(box);
                foreach (var row in rows)
                    Assert.Contains(row.Source, Find<System.Windows.Forms.Label>(box, "labelAffectedComponents").Text);

                var keys = rows.Select(r => r.Key).ToList();
                Tray.WaitFor(() => !new GlobalDb().CommunicationStates.GetUnAnnounced().Any(r => keys.Contains(r.Key)));
            }
            finally
            {
                program.GetField("_form", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            }
        }
    }
}
