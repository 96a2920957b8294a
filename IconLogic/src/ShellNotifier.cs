using System.Runtime.InteropServices;

namespace IconLogic
{
    /// <summary>
    /// Thin wrapper over SHChangeNotify so Refresher can be tested with a fake notifier.
    /// </summary>
    public class ShellNotifier : IShellNotifier
    {
        [DllImport("shell32.dll")]
        public static extern void SHChangeNotify
            (int wEventId,            // Describes the event.
             uint uFlags,             // Flags that indicate the meaning
                                     // of the dwItem1 and dwItem2 parameters.
             System.IntPtr dwItem1,   // First event-dependent value.
             System.IntPtr dwItem2);

        private const int SHCNE_UPDATEDIR         = 0x00001000;
        private const int SHCNE_UPDATEITEM        = 0x00002000;
        private const int SHCNE_ASSOCCHANGED      = 0x08000000;
        
        // The meaning of the dwItem1 and dwItem2 parameters.
	    private const uint SHCNF_FLUSH            = 0x1000;  
        // SHChangeNotify treats this as a PIDL.  
        private const uint SHCNF_IDLIST           = 0x0000;

        public void NotifyItem(uint uFlags, string sysPath)
        {
            System.IntPtr lPath = System.IntPtr.Zero;
            try
            {
                // The string is marshalled by hand as UTF-16 because the flags passed in say the
                // item is a wide path; the buffer is freed in finally even if the call throws.
                lPath = Marshal.StringToHGlobalUni(sysPath); // default marshaller converts strings to ANSI
                SHChangeNotify(SHCNE_UPDATEITEM, uFlags, lPath, System.IntPtr.Zero);
            }
            finally
            {
                if (lPath != System.IntPtr.Zero)
                    Marshal.FreeHGlobal(lPath);
            }
        }

        public void NotifyAll(bool synchronously)
        {
            // The synchronous case adds SHCNF_FLUSH, so the call waits for the shell.
            SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST | (synchronously ? SHCNF_FLUSH : 0), System.IntPtr.Zero, System.IntPtr.Zero);
        }
    }
}
