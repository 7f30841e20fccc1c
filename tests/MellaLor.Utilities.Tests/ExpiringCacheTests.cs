using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MellaLor.Utilities.Caching;
using MellaLor.Utilities.ElvoLix.Files;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class ExpiringCacheTests
    {
        private const FolderMetaDataRequest.CacheUsageOptions Cache = FolderMetaDataRequest.CacheUsageOptions.Cache;

        [Fact]
        public void Children_AreLoadedOnce_UntilTheyExpire()
        {
            int loads = 0;
            var cache = new ExpiringCache<string>((path, usage, wait) =>
            {
                var n = Interlocked.Increment(ref loads);
                return new Dictionary<string, string> { { path + @"\a.txt", "v" + n } };
            }, TimeSpan.FromMilliseconds(300));

            Assert.Equal("v1", cache.GetChildren(@"C:\Orion\Matter", Cache)[@"C:\Orion\Matter\a.txt"]);
            Assert.Equal("v1", cache.GetChildren(@"c:\orion\matter", Cache)[@"C:\Orion\Matter\a.txt"]);
            string child;
            Assert.True(cache.TryGetChild(@"C:\Orion\Matter\a.txt", out child));
            Assert.True(cache.ContainsKey(@"C:\Orion\Matter\a.txt"));
            Assert.False(cache.ContainsKey(@"C:\Orion\Other"));

            Thread.Sleep(400);
            Dictionary<string, string> stale;
            Assert.True(cache.TryGetChildren(@"C:\Orion\Matter", out stale));
            Assert.Equal("v1", stale[@"C:\Orion\Matter\a.txt"]);
            Assert.Equal("v2", cache.GetChildren(@"C:\Orion\Matter", Cache)[@"C:\Orion\Matter\a.txt"]);
        }

        [Fact]
        public async Task ConcurrentRequests_ShareOneLoad_AndAFailedLoadIsRetried()
        {
            int loads = 0;
            var gate = new ManualResetEventSlim();
            var cache = new ExpiringCache<int>((path, usage, wait) =>
            {
                if (Interlocked.Increment(ref loads) == 1)
                    throw new TimeoutException("service down");
                gate.Wait();
                return new Dictionary<string, int> { { path + @"\x", loads } };
            }, null);

            Assert.Throws<TimeoutException>(() => cache.GetChildren(@"C:\F", Cache));
            var first = Task.Run(() => cache.GetChildren(@"C:\F", Cache));
            var second = Task.Run(() => cache.GetChildren(@"C:\F", Cache));
            Thread.Sleep(200);
            gate.Set();
            Assert.Same(await first, await second);
            Assert.Equal(2, loads);
        }
    }
}
