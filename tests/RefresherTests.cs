using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using global::IconLogic;
using Xunit;

namespace Tests
{
    public class RefresherTests
    {
        class RecordingNotifier : IShellNotifier
        {
            public readonly List<string> Items = new List<string>();

            public void NotifyAll(bool synchronously) { }

            public void NotifyItem(uint uFlags, string path)
            {
                lock (Items)
                {
                    Items.Add(uFlags.ToString("X") + " " + path);
                }
            }

            public string[] After(int milliseconds)
            {
                Thread.Sleep(milliseconds);
                lock (Items)
                {
                    return Items.ToArray();
                }
            }
        }

        static readonly string Root = Path.Combine(Path.GetTempPath(), "sync");

        static string Under(params string[] names)
        {
            return Path.Combine(new[] { Root }.Concat(names).ToArray());
        }

        static Refresher NewRefresher(RecordingNotifier notifier)
        {
            var refresher = new Refresher();
            refresher.notifier = notifier;
            return refresher;
        }

        [Fact]
        public void APathAndItsParentsGoOutOnceInOneBatchAfterTheDelay()
        {
            var notifier = new RecordingNotifier();
            var refresher = NewRefresher(notifier);
            refresher.SetRoot(Root);

            refresher.RefreshExplorerPathAndParents(Under("a", "b.txt"));
            refresher.RefreshExplorerPathAndParents(Under("a", "c.txt"));
            Assert.Empty(notifier.After(50));

            string[] sent = notifier.After(1000);
            Assert.Contains("3005 " + Under("a", "b.txt"), sent);
            Assert.Contains("3005 " + Under("a", "c.txt"), sent);
            Assert.Contains("3005 " + Under("a"), sent);
            Assert.Contains("3005 " + Root, sent);
            Assert.Equal(sent.Distinct().Count(), sent.Length);
        }

        [Fact]
        public void AQueuedPathStopsTheWalkUp()
        {
            var refresher = NewRefresher(new RecordingNotifier());
            refresher.SetRoot(Root);

            Assert.True(refresher.RefreshExplorerPath(Under("a")));
            refresher.RefreshExplorerPathAndParents(Under("a", "b.txt"));

            Assert.Equal(new[] { Under("a"), Under("a", "b.txt") }, refresher.refreshList.Cast<string>());
        }

        [Fact]
        public void WithoutARootNoPathGoesOut()
        {
            var notifier = new RecordingNotifier();
            var refresher = NewRefresher(notifier);

            refresher.RefreshExplorerPathAndParents(Under("a", "b.txt"));

            Assert.Empty(notifier.After(500));
        }
    }
}
