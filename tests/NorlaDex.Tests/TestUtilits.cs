using System;
using System.Collections.Concurrent;
using System.IO;
using Xunit;

// The device stand-ins read their input from environment variables, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorlaDex.Tests
{
    internal static class TestUtilits
    {
        /// <summary>
        /// The next event a reader, scanner or service raised, or a failure after the timeout.
        /// </summary>
        public static object Next(BlockingCollection<object> events, int timeoutMs = 10000)
        {
            Assert.True(events.TryTake(out object item, timeoutMs), "no event within " + timeoutMs + " ms");
            return item;
        }

        public static void WaitUntil(Func<bool> condition, int timeoutMs = 20000)
        {
            var end = DateTime.Now.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "condition not met within " + timeoutMs + " ms");
                System.Threading.Thread.Sleep(50);
            }
        }

        public static string RepositoryRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "NorlaDex.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
