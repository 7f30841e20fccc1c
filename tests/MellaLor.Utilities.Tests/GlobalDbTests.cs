using System;
using System.IO;
using System.Linq;
using MellaLor.Utilities.Data;
using Xunit;
using Status = MellaLor.Utilities.Data.CommunicationState.JabberConnectionStatus;

namespace MellaLor.Utilities.Tests
{
    public class GlobalDbTests
    {
        /// <summary>The channel records connects and disconnects; the tray shows each unrepaired disconnect once.</summary>
        [Fact]
        public void CommunicationStates_UnannouncedUntilDisplayedOrReconnected()
        {
            Assert.True(Directory.Exists(TestEnv.Root));
            var db = new GlobalDb();
            Assert.StartsWith(TestEnv.Root, db.FilePath);
            var states = db.CommunicationStates;
            Assert.Empty(states.GetUnAnnounced());

            var t0 = new DateTime(2024, 3, 1, 10, 0, 0, 123);
            states.Insert(Status.Disconnected, t0);
            states.Insert(Status.Connected, t0.AddSeconds(5));
            Assert.Empty(states.GetUnAnnounced());

            states.Insert(Status.Disconnected, t0.AddMinutes(1));
            var row = Assert.Single(new GlobalDb().CommunicationStates.GetUnAnnounced());
            Assert.Equal(t0.AddMinutes(1), row.EventTime);
            Assert.False(string.IsNullOrEmpty(row.Source));

            states.UpdateDisplayed(new[] { row.Key.Value }.ToList());
            Assert.Empty(states.GetUnAnnounced());

            states.Insert(Status.Disconnected, t0.AddMinutes(2));
            Assert.NotEqual(row.Key, Assert.Single(states.GetUnAnnounced()).Key);
        }
    }
}
