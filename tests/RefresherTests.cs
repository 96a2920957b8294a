/*
 * Tests the Refresher, which queues Explorer refresh notices for a path and its parents up to a
 * set root and sends them later in one batch. A RecordingNotifier replaces the shell notifier. It
 * keeps each notice with its flags in hex and the time of the first one.
 */
using System.Collections.Generic;
using System.Diagnostics;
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
            /// <summary>
            /// Started along with the notifier, so FirstAt counts milliseconds from its creation.
            /// </summary>
            readonly Stopwatch clock = Stopwatch.StartNew();
            readonly List<string> items = new List<string>();
            public long FirstAt = -1;

            public void NotifyAll(bool synchronously) { }

            public void NotifyItem(uint uFlags, string path)
            {
                // Notices may arrive on another thread, so the list and FirstAt change under a
                // lock.
                lock (items)
                {
                    if (FirstAt < 0)
                    {
                        FirstAt = clock.ElapsedMilliseconds;
                    }
                    items.Add(uFlags.ToString("X") + " " + path);
                }
            }

            /// <summary>
            /// What was sent once the expected notices came, or a time ran out, and a while more.
            /// </summary>
            public string[] Sent(params string[] expected)
            {
                var waiting = Stopwatch.StartNew();
                // Waits up to 5 seconds for every expected notice; with none expected, the loop is
                // skipped.
                while (waiting.ElapsedMilliseconds < 5000 && Snapshot().Intersect(expected).Count() < expected.Length)
                {
                    Thread.Sleep(20);
                }
                // The extra 400 ms lets late or repeated notices show up for the duplicate check.
                Thread.Sleep(400);
                return Snapshot();
            }

            string[] Snapshot()
            {
                lock (items)
                {
                    return items.ToArray();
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
            // The notifier field is set directly, so notices reach the recorder.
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

            // The walk goes up from each file through a to Root, and the shared parent a must be
            // sent only once. Every notice carries flags 3005 in hex.
            string[] expected = new[] { Under("a", "b.txt"), Under("a", "c.txt"), Under("a"), Root }.Select(path => "3005 " + path).ToArray();
            string[] sent = notifier.Sent(expected);
            Assert.Empty(expected.Except(sent));
            Assert.Equal(sent.Distinct().Count(), sent.Length);
            // A first notice no sooner than 190 ms after the notifier was made shows that the
            // batch waits before sending.
            Assert.InRange(notifier.FirstAt, 190, long.MaxValue);
        }

        [Fact]
        public void AQueuedPathStopsTheWalkUp()
        {
            var refresher = NewRefresher(new RecordingNotifier());
            refresher.SetRoot(Root);

            Assert.True(refresher.RefreshExplorerPath(Under("a")));
            refresher.RefreshExplorerPathAndParents(Under("a", "b.txt"));

            // Because a was already queued, the walk from b.txt stops there, so Root is never
            // added.
            Assert.Equal(new[] { Under("a"), Under("a", "b.txt") }, refresher.refreshList.Cast<string>());
        }

        [Fact]
        public void WithoutARootNoPathGoesOut()
        {
            var notifier = new RecordingNotifier();
            var refresher = NewRefresher(notifier);

            refresher.RefreshExplorerPathAndParents(Under("a", "b.txt"));

            // With no root set, nothing arrives within the 400 ms that Sent waits when nothing is
            // expected.
            Assert.Empty(notifier.Sent());
        }
    }
}
