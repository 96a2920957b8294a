// Stand-in for the SharpShell library, which NuGet does not serve here. It holds only the members
// that this project's shell extensions use, and the calls that Windows Explorer (stubs/Explorer
// here) and the registration tool make on them. There is no COM: the host calls these directly.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SharpShell.Attributes;
using SharpShell.Interop;

namespace SharpShell.Attributes
{
    public enum AssociationType
    {
        Directory,
        AllFiles
    }

    /// <summary>
    /// Names the kind of shell item that a server is registered for.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class COMServerAssociationAttribute : Attribute
    {
        public COMServerAssociationAttribute(AssociationType associationType)
        {
            AssociationType = associationType;
        }

        public AssociationType AssociationType { get; private set; }
    }

    /// <summary>
    /// Marks a static method (Type serverType, RegistrationType registrationType) that the
    /// registration run calls after registering a server.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CustomRegisterFunctionAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a static method (Type serverType, RegistrationType registrationType) that the
    /// registration run calls when unregistering a server.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class CustomUnregisterFunctionAttribute : Attribute
    {
    }
}

namespace SharpShell.Interop
{
    /// <summary>
    /// The attributes that Explorer passes with the item it asks about.
    /// </summary>
    [Flags]
    public enum FILE_ATTRIBUTE : uint
    {
        FILE_ATTRIBUTE_DIRECTORY = 0x00000010,
        FILE_ATTRIBUTE_NORMAL = 0x00000080
    }
}

namespace SharpShell.ServerRegistration
{
    public enum RegistrationType
    {
        OS32Bit,
        OS64Bit
    }

    /// <summary>
    /// The part of the registration tool that runs a server's own registration functions.
    /// </summary>
    public static class ServerRegistrationManager
    {
        public static void RegisterServer(Type serverType, RegistrationType registrationType)
        {
            InvokeMarked(serverType, registrationType, typeof(CustomRegisterFunctionAttribute));
        }

        public static void UnregisterServer(Type serverType, RegistrationType registrationType)
        {
            InvokeMarked(serverType, registrationType, typeof(CustomUnregisterFunctionAttribute));
        }

        private static void InvokeMarked(Type serverType, RegistrationType registrationType, Type attributeType)
        {
            for (Type type = serverType; type != null; type = type.BaseType)
            {
                var methods = type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(method => method.IsDefined(attributeType, false));
                foreach (MethodInfo method in methods)
                {
                    try
                    {
                        method.Invoke(null, new object[] { serverType, registrationType });
                    }
                    catch (TargetInvocationException e)
                    {
                        throw e.InnerException;
                    }
                }
            }
        }
    }
}

namespace SharpShell.SharpContextMenu
{
    public abstract class SharpContextMenu
    {
        /// <summary>
        /// The items selected in Explorer when it asked for the menu.
        /// </summary>
        public IEnumerable<string> SelectedItemPaths { get; private set; } = Enumerable.Empty<string>();

        protected abstract bool CanShowMenu();

        protected abstract ContextMenuStrip CreateMenu();

        /// <summary>
        /// Explorer's call for the selected items: the menu to show, or null when there is none.
        /// </summary>
        public ContextMenuStrip QueryContextMenu(IEnumerable<string> selectedItemPaths)
        {
            SelectedItemPaths = selectedItemPaths.ToList();
            try
            {
                return CanShowMenu() ? CreateMenu() : null;
            }
            catch (Exception e)
            {
                // No exception crosses the COM boundary into Explorer: the call fails, and no menu
                // is shown.
                Console.Error.WriteLine(GetType().Name + " failed to give a menu: " + e.Message);
                return null;
            }
        }
    }
}

namespace SharpShell.SharpIconOverlayHandler
{
    public abstract class SharpIconOverlayHandler
    {
        protected abstract bool CanShowOverlay(string path, FILE_ATTRIBUTE attributes);

        protected abstract Icon GetOverlayIcon();

        protected abstract int GetPriority();

        protected abstract string GetIconFilePath(out int? iconIndex);

        /// <summary>
        /// Explorer's call: does this overlay show on the item?
        /// </summary>
        public bool IsMemberOf(string path, FILE_ATTRIBUTE attributes)
        {
            try
            {
                return CanShowOverlay(path, attributes);
            }
            catch (Exception e)
            {
                // No exception crosses the COM boundary into Explorer: the overlay is not shown.
                Console.Error.WriteLine(GetType().Name + " failed on " + path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>
        /// Explorer's call: the file that holds the overlay's icon.
        /// </summary>
        public string GetOverlayInfo()
        {
            int? iconIndex;
            return GetIconFilePath(out iconIndex);
        }

        /// <summary>
        /// Explorer's call: the overlay's priority among those that show on an item.
        /// </summary>
        public int Priority
        {
            get { return GetPriority(); }
        }
    }
}
