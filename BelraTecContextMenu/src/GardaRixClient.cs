/*
 * Adds a shell context menu for folders and all files, built from a menu tree that a local service
 * returns over a named pipe. Before the menu shows, CanShowMenu runs UpdateMenuRoot, which ensures
 * a client exists and asks the service for the tree of the selected paths, storing it in _root.
 * CreateMenu then turns that stored tree into Windows Forms items, so it relies on an earlier
 * CanShowMenu call having filled _root. A click on an item sends the selected paths and the item's
 * action id back to the service. The service client and the logger are static, so all instances in
 * the process share them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using BelraTec.ContextMenu.RalleLinContextMenuService;
using log4net;
using log4net.Config;
using SharpShell.Attributes;
using SharpShell.SharpContextMenu;
using System.ServiceModel;
using System.IO;
using System.Reflection;
using log4net.Util;

namespace BelraTec.ContextMenu
{
    [ComVisible(true)]
    [COMServerAssociation(AssociationType.Directory)]
    [COMServerAssociation(AssociationType.AllFiles)]

    public class GardaRixClient : SharpContextMenu
    {
        /// <summary>
        /// Held while the shared client is checked, reset or replaced, so two instances do not both
        /// build a client at once.
        /// </summary>
        private static object _ContextMenuServiceClientCreationLock = new object();
        private const string _endpointAddress = @"net.pipe://localhost/RalleLinContextMenuService/service/";

        /// <summary>
        /// Set only when GetSyncRootMenuItem returns; if a later request throws, the last tree
        /// received is kept.
        /// </summary>
        private RootMenuItem _root;
        private static ContextMenuServiceClient _client;
        private static ILog logger;

        public GardaRixClient()
        {
            InitLogging();
        }

        protected override bool CanShowMenu()
        {
            UpdateMenuRoot();
            // A null root, null MenuItems or an empty list hides the menu.
            return _root != null && _root.MenuItems != null && _root.MenuItems.Count() > 0;
        }

        protected override ContextMenuStrip CreateMenu()
        {
            ContextMenuStrip contextMenuStrip = new ContextMenuStrip();
            // An empty strip is returned so the shell still gets a valid menu.
            if (_root == null)
            {
                logger.Info("Tried to create a menu, but the root menu item from sync was null.");
                return contextMenuStrip;
            }
            CreateMenu(_root.MenuItems, contextMenuStrip.Items);
            
            return contextMenuStrip;
        }

        /// <summary>
        /// Recursive: each item becomes a separator or a menu item, and its Children are built into
        /// that item's DropDownItems. For example, [Open, ---, Share[Link]] gives three top-level
        /// entries, and Share gets a submenu holding Link.
        /// </summary>
        protected virtual void CreateMenu(List<SyncMenuItem> boxItems, ToolStripItemCollection toolStripItemCollection)
        {
            foreach (SyncMenuItem boxItem in boxItems)
            {
                // Only the exact text "---" becomes a separator; the item's other fields and
                // children are ignored.
                if (boxItem.DisplayName == "---")
                {
                    toolStripItemCollection.Add(new ToolStripSeparator());
                    continue;
                }

                ToolStripMenuItem formsItem = new ToolStripMenuItem()
                {
                    Text = boxItem.DisplayName,
                    Enabled = boxItem.Enabled,
                    Checked = boxItem.Checked
                };

                try
                {
                    // A missing or unreadable icon is only logged, and the item is still added
                    // without an image. The item gets a copy, so the icon file is not kept open.
                    if (boxItem.IconPath != null)
                        using (System.Drawing.Bitmap icon = new System.Drawing.Bitmap(boxItem.IconPath))
                            formsItem.Image = new System.Drawing.Bitmap(icon);
                } 
                catch
                {
                    logger.Info("Unable to create Image from " + boxItem.IconPath);
                }
                
                RegisterItemClick(boxItem, formsItem);
                toolStripItemCollection.Add(formsItem);
                CreateMenu(boxItem.Children, formsItem.DropDownItems);
            }
        }

        protected virtual void CreateClient()
        {
            lock(_ContextMenuServiceClientCreationLock)
            {
                if (_client != null)
                {
                    logger.Info("Contoso Context Menu Service Client is in state " + _client.State.ToString());

                    // A closed client cannot be reused and is dropped; a faulted one is aborted
                    // first so its channel is released.
                    if (_client.State == CommunicationState.Closed)
                        _client = null;
                    else if (_client.State == CommunicationState.Faulted)
                    {
                        logger.Info("Aborting Contoso Context Menu Service Client");
                        _client.Abort();
                        _client = null;
                    }
                }

                if (_client == null)
                {
                    logger.Info("Starting Contoso Context Menu Service Client");
                    // Transport security on the pipe, matching the endpoint address above.
                    var bindingPipe = new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport);
                    var endpointAddress = new EndpointAddress(_endpointAddress);
                    try
                    {
                        // Building the client does not reach the service yet, so connection errors
                        // mostly appear at the first call in UpdateMenuRoot or PerformItemClick.
                        _client = new ContextMenuServiceClient(bindingPipe, endpointAddress);
                    }
                    catch(Exception e)
                    {
                        logger.Info("Couldn't connect to contoso context menu service when attempting to create the client: " + e.ToString());
                    }
                    
                    logger.Info("Started Contoso Context Menu Service Client");
                }
            }
        }

        private void InitLogging()
        {
            // Logging is configured once per process, by whichever instance is created first.
            if (logger == null)
            {
                logger = LogManager.GetLogger(typeof(GardaRixClient));

                GlobalContext.Properties["LogsDir"] = OSUtil.OSUtil.GetLogsFolder();

                System.Reflection.Assembly thisAssembly = Assembly.GetAssembly(typeof(GardaRixClient));
                // The log4net settings sit next to the assembly, named after its path plus
                // ".config", for example Menu.dll.config.
                var configFilePath = thisAssembly.Location + ".config";
                XmlConfigurator.Configure(new FileInfo(configFilePath));
                string version = thisAssembly.GetName().Version.ToString();
                logger.Info("version " + version + " configured with: " + configFilePath);

                // Get rid of old logs
                OSUtil.Log4NetUtil.RemoveOldLog4NetLogs();
            }

            
        }

        protected virtual void UpdateMenuRoot()
        {
            CreateClient();
            
            if (_client != null)
            {
                try {
                    // SelectedItemPaths holds the items the user right-clicked, copied into a list
                    // for the service call.
                    _root = _client.GetSyncRootMenuItem(SelectedItemPaths.ToList<string>());
                }
                catch(EndpointNotFoundException){
                    // This is a normal case, which happens when the application is not open. Just do the default behavior. 
                }
                catch (Exception e)
                {
                    logger.Info("Couldn't connect to contoso context menu service when asking for the menu root: " + e.ToString());
                    // Aborting leaves the client Closed, so the next CreateClient replaces it with
                    // a new one.
                    _client.Abort();
                }
            }
        }

        protected virtual void RegisterItemClick(SyncMenuItem boxItem, ToolStripMenuItem formsItem) 
        {
            if (boxItem.ActionId != null)
            {
                // SelectedItemPaths is read when the click happens, not when the menu is built;
                // items with no ActionId get no handler.
                formsItem.Click += (sender, args) => PerformItemClick(SelectedItemPaths.ToList<string>(), boxItem.ActionId);
            }
        }

        protected virtual void PerformItemClick(List<string> paths, string actionId)
        {
            CreateClient();
            if (_client != null)
            {
                try
                {
                    _client.PerformSyncMenuItem(paths, actionId);
                    // The client is closed after each action and cleared, so the next request
                    // builds a fresh one.
                    _client.Close();
                    _client = null;
                }
                catch (Exception e)
                {
                    logger.Info("Couldn't connect to contoso context menu service when trying to perform an action: " + e.ToString());
                    _client.Abort();
                }
            }
                
        }
    }
}
