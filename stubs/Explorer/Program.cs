// Stand-in for Windows Explorer, which these machines lack: a console program that creates the
// shell extensions and makes on them only the calls that Explorer makes (see stubs/SharpShell), and
// prints what Explorer would show.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using BelraTec.ContextMenu;
using IconOverlayClient;
using Microsoft.Win32;
using SharpShell.Interop;
using SharpShell.ServerRegistration;
using SharpShell.SharpIconOverlayHandler;

namespace Explorer
{
    /// <summary>
    /// Unlike Windows Explorer, which draws at most one overlay on an item (the one with the
    /// highest priority among those that claim it), Overlay here prints every handler whose
    /// IsMemberOf returns true.
    /// </summary>
    static class Program
    {
        const string OverlayIdentifiersKey = @"Software\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        static readonly Type[] OverlayHandlers =
        {
            typeof(SyncedIconOverlay), typeof(ProblemIconOverlay), typeof(LockedIconOverlay),
            typeof(LockedByOtherIconOverlay), typeof(NotSyncedIconOverlay)
        };

        [STAThread]
        static int Main(string[] args)
        {
            string command = args.Length > 0 ? args[0] : "";
            if (command == "menu" && args.Length > 1)
            {
                return Menu(args.Skip(1), null);
            }
            if (command == "click" && args.Length > 2)
            {
                return Menu(args.Skip(2), args[1]);
            }
            if (command == "overlay" && args.Length > 1)
            {
                Overlay(args.Skip(1));
                return 0;
            }
            if (command == "register" || command == "unregister")
            {
                Register(command == "register");
                return 0;
            }
            Console.Error.WriteLine("usage: Explorer.exe menu PATH... | click TEXT PATH... | overlay PATH... | register | unregister");
            return 2;
        }

        static int Menu(IEnumerable<string> paths, string clickText)
        {
            ContextMenuStrip menu = new GardaRixClient().QueryContextMenu(paths);
            if (menu == null)
            {
                Console.WriteLine("no menu");
                return clickText == null ? 0 : 1;
            }
            Print(menu.Items, "");
            if (clickText == null)
            {
                return 0;
            }
            ToolStripMenuItem item = Find(menu.Items, clickText);
            if (item == null)
            {
                Console.WriteLine("no item " + clickText);
                return 1;
            }
            Console.WriteLine("clicking " + clickText);
            item.PerformClick();
            return 0;
        }

        static void Print(ToolStripItemCollection items, string indent)
        {
            foreach (ToolStripItem item in items)
            {
                ToolStripMenuItem menuItem = item as ToolStripMenuItem;
                if (menuItem == null)
                {
                    Console.WriteLine(indent + "----------");
                    continue;
                }
                Console.WriteLine(indent + (menuItem.Checked ? "[x] " : "") + menuItem.Text + (menuItem.Enabled ? "" : " (disabled)"));
                Print(menuItem.DropDownItems, indent + "    ");
            }
        }

        static ToolStripMenuItem Find(ToolStripItemCollection items, string text)
        {
            foreach (ToolStripMenuItem item in items.OfType<ToolStripMenuItem>())
            {
                ToolStripMenuItem found = item.Text == text ? item : Find(item.DropDownItems, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        static void Overlay(IEnumerable<string> paths)
        {
            // Explorer loads each handler once and asks every one of them about every item.
            var handlers = OverlayHandlers.Select(type => (SharpIconOverlayHandler)Activator.CreateInstance(type)).ToList();
            foreach (string path in paths)
            {
                // Only the directory flag or the normal flag is passed. Windows Explorer passes
                // the item's actual file attributes, such as hidden or read-only.
                var attributes = Directory.Exists(path) ? FILE_ATTRIBUTE.FILE_ATTRIBUTE_DIRECTORY : FILE_ATTRIBUTE.FILE_ATTRIBUTE_NORMAL;
                var shown = handlers.Where(handler => handler.IsMemberOf(path, attributes)).Select(handler => handler.GetType().Name).ToList();
                Console.WriteLine(path + ": " + (shown.Count > 0 ? string.Join(", ", shown) : "no overlay"));
            }
            foreach (SharpIconOverlayHandler handler in handlers)
            {
                Console.WriteLine(handler.GetType().Name + ": icon " + handler.GetOverlayInfo() + ", priority " + handler.Priority);
            }
        }

        static void Register(bool register)
        {
            using (var hive = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                if (register)
                {
                    // Windows always has this key; Mono's registry starts without it.
                    hive.CreateSubKey(OverlayIdentifiersKey).Close();
                }
                foreach (Type type in OverlayHandlers)
                {
                    if (register)
                    {
                        ServerRegistrationManager.RegisterServer(type, RegistrationType.OS64Bit);
                    }
                    else
                    {
                        ServerRegistrationManager.UnregisterServer(type, RegistrationType.OS64Bit);
                    }
                }
                using (var identifiers = hive.OpenSubKey(OverlayIdentifiersKey))
                {
                    Console.WriteLine("ShellIconOverlayIdentifiers:");
                    foreach (string name in identifiers == null ? new string[0] : identifiers.GetSubKeyNames())
                    {
                        using (var key = identifiers.OpenSubKey(name))
                        {
                            Console.WriteLine("  '" + name + "' = " + key.GetValue(null));
                        }
                    }
                }
            }
        }
    }
}
