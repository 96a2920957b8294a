/*
 * These tests cover IconOverlayService in the test process without any WCF host. Before any
 * callback is set, GetSyncIconOverlayInfo is expected to answer None. A callback set through one
 * instance is expected to answer for every instance, whether created before or after it was set.
 * Log is expected to reach only a log callback set before the call.
 */
extern alias OverlayService;

using System.Collections.Generic;
using OverlayService::SyncIconOverlayService;
using Xunit;

namespace Tests
{
    public class IconOverlayServiceTests
    {
        public IconOverlayServiceTests()
        {
            TestHome.Use();
        }

        /// <summary>
        /// The callback is shared by the whole process, so this is the only test that sets it.
        /// </summary>
        [Fact]
        public void AnswersNoneUntilACallbackAnswersForEveryInstance()
        {
            var first = new IconOverlayService();
            // This path is asked before any callback is set, so it must not appear in the asked
            // list.
            Assert.Equal(SyncIconOverlayIcon.None, first.GetSyncIconOverlayInfo("/sync/a.txt").IconToShow);

            var asked = new List<string>();
            first.SetGetSyncIconOverlayInfoCallback(path =>
            {
                asked.Add(path);
                return new IconOverlayInfo() { IconToShow = SyncIconOverlayIcon.Problem };
            });

            // This instance was created after the callback was set, and the one below before it.
            // Both are expected to reach the callback.
            Assert.Equal(SyncIconOverlayIcon.Problem, new IconOverlayService().GetSyncIconOverlayInfo("/sync/b.txt").IconToShow);
            Assert.Equal(SyncIconOverlayIcon.Problem, first.GetSyncIconOverlayInfo("/sync/c.txt").IconToShow);
            Assert.Equal(new[] { "/sync/b.txt", "/sync/c.txt" }, asked);
        }

        [Fact]
        public void LogGoesToTheLogCallbackOnly()
        {
            var service = new IconOverlayService();
            // "before" has no callback to go to, and it is not expected to be replayed once one is
            // set.
            service.Log("before");

            var logged = new List<string>();
            service.SetLogCallback(logged.Add);
            service.Log("after");

            Assert.Equal(new[] { "after" }, logged);
        }
    }
}
