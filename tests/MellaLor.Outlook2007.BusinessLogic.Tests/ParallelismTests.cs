using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MellaLor.Outlook2007.BusinessLogic.Parallelism;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using Xunit;

namespace MellaLor.Outlook2007.BusinessLogic.Tests
{
    /// <summary>The folder trees of several matters, fetched in parallel.</summary>
    [Collection("Outlook")]
    public class ParallelismTests
    {
        private readonly OutlookFixture _fixture;

        public ParallelismTests(OutlookFixture fixture)
        {
            _fixture = fixture;
        }

        private static List<FolderTreeRequest> Requests(int count)
        {
            return Enumerable.Range(1, count).Select(i => new FolderTreeRequest { Path = "p" + i, MatterId = "m" + i, MatterUrl = "u" + i, Client = "c" + i }).ToList();
        }

        [Fact]
        public void DotnetParallelism_RunsTheWorkOfEveryRequest_KeyedByMatter()
        {
            var trees = new DotnetParallelism().SwampThreads((path, matter, url, client) =>
            {
                Thread.Sleep(50);
                return new ResourceTree { RootItemId = path + "|" + url + "|" + client };
            }, Requests(8));

            Assert.Equal(8, trees.Count);
            Assert.Equal("p3|u3|c3", trees["m3"].RootItemId);
        }

        [Fact]
        public void DotnetParallelism_StopsWhenCancelled_AndGivesWhatItHas()
        {
            using (var cancel = new CancellationTokenSource())
            {
                var trees = new DotnetParallelism(cancel.Token).SwampThreads((path, matter, url, client) =>
                {
                    cancel.Cancel();
                    return new ResourceTree();
                }, Requests(200));

                Assert.InRange(trees.Count, 1, 199);
            }
        }

        [Fact]
        public void ConventionalParallelism_RefusesTheWork()
        {
            Assert.Throws<NotSupportedException>(() => new ConventionalParallelism().SwampThreads((p, m, u, c) => new ResourceTree(), Requests(2)));
        }

        [Fact]
        public void TheOutlookService_FetchesTheMattersTreesOverTheBus_WithoutBackupFolders()
        {
            var service = (OutlookContentManagerService)_fixture.Outlook.AddIn.ContentManagerService;
            var matters = new List<FolderTreeRequest>
            {
                new FolderTreeRequest { Path = OutlookFixture.ProductName + @"\Client A\Matter 1", MatterId = "m1" },
                new FolderTreeRequest { Path = OutlookFixture.ProductName + @"\Client A\Matter 2", MatterId = "m2" }
            };

            var trees = service.GetFolderTreeAsync(matters);

            Assert.Equal(new[] { "m1", "m2" }, trees.Keys.OrderBy(k => k));
            Assert.Empty(trees["m1"].Resources);
            Assert.Equal(new[] { "Pleadings" }, trees["m2"].Resources.Select(r => r.DisplayName));
        }
    }
}
