using System;
using System.Collections.Generic;
using System.IO;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber.Messages;
using Xunit;
using static CyvaVio.Desktop.Agent.Tests.Adc.AdcFixture;

namespace CyvaVio.Desktop.Agent.Tests.Adc
{
    /// <summary>
    /// The agent's upload and folder queues, asked over the bus by a 009 ContentManagerService,
    /// against the web-service stand-in.
    /// </summary>
    [Collection("AgentWeb")]
    public class AgentQueueTests
    {
        private readonly AgentWebFixture _fixture;

        public AgentQueueTests(AgentWebFixture fixture)
        {
            _fixture = fixture;
        }

        private string Stored(string relative)
        {
            var stored = _fixture.Seed.Send("GET", DavUrl(relative), (string)null);
            return stored.Item1 == 200 ? stored.Item2 : null;
        }

        [Fact]
        public void AFailedUploadThatMovedTheFile_PutsTheFileBackWhereItWas()
        {
            var matter = _fixture.NewMatter("MoveBack");
            _fixture.Seed.Send("PUT", DavUrl(matter + "/taken.txt"), "first", "application/octet-stream");
            var destination = _fixture.ResourcePath(matter + "/taken.txt");
            var local = _fixture.LocalFile("taken.txt", "second");
            _fixture.Browse(matter);

            _fixture.Service.SendFiles(new List<FileMoveRequest>
            {
                new FileMoveRequest
                {
                    Action = FileAction.Upload, Type = IOTypes.File, Source = local, Destination = destination, CreationDate = DateTime.Now,
                    DuplicateAction = DuplicacteFileOption.None, UploadSnapshotAction = UploadSnapshotAction.Move
                }
            }, false);

            Assert.Equal(ProgressInformation.ProgressType.Error, _fixture.UploadOutcome(destination));
            Assert.Equal("second", File.ReadAllText(local));
        }
    }
}
