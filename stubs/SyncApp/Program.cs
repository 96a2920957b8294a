// Stand-in for the sync application, which these machines lack. It hosts the overlay service on the
// named pipe that the overlay handlers call, answers it from IconLogic on item_status.db, and, since
// Mono's WCF cannot carry a named pipe call, prints for each path read from standard input the answer
// that an overlay client would get.
using System;
using System.ServiceModel;
using SyncIconOverlayService;

namespace SyncApp
{
    static class Program
    {
        const string EndpointAddress = "net.pipe://localhost/RalleLinIconOverlayService/service/";

        static int Main()
        {
            ServiceHost host = new ServiceHost(typeof(IconOverlayService));
            host.AddServiceEndpoint(typeof(IIconOverlayService), new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport), EndpointAddress);
            host.Open();

            // The service configures logging, so it comes before IconLogic, which logs too.
            IconOverlayService service = new IconOverlayService();
            IconLogic.IconLogic logic = new IconLogic.IconLogic();
            logic.Refresh();

            service.SetGetSyncIconOverlayInfoCallback(path => new IconOverlayInfo() { IconToShow = IconFor(logic, path) });
            service.SetLogCallback(message => Console.WriteLine("log: " + message));
            service.Log("hosting the overlay service at " + EndpointAddress);
            service.StartDisplayingIcons();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Length > 0)
                {
                    Console.WriteLine(line + ": " + service.GetSyncIconOverlayInfo(line).IconToShow);
                }
            }

            service.StopDisplayingIcons();
            logic.Close();
            host.Close();
            service.Log("stopped");
            return 0;
        }

        /// <summary>
        /// The service's own database branch, in its order.
        /// </summary>
        static SyncIconOverlayIcon IconFor(IconLogic.IconLogic logic, string path)
        {
            if (logic.DisplayItemSynced(path))
            {
                return SyncIconOverlayIcon.Synced;
            }
            if (logic.DisplayItemPending(path))
            {
                return SyncIconOverlayIcon.NotSynced;
            }
            if (logic.DisplayItemLocked(path))
            {
                return SyncIconOverlayIcon.Locked;
            }
            if (logic.DisplayItemLockedByOther(path))
            {
                return SyncIconOverlayIcon.LockedByOther;
            }
            if (logic.DisplayItemProblem(path))
            {
                return SyncIconOverlayIcon.Problem;
            }
            return SyncIconOverlayIcon.None;
        }
    }
}
