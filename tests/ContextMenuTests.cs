/*
 * These tests exercise the context menu client GardaRixClient in two ways. The first asks it for a
 * menu with no overlay service answering in the test process. The second builds a menu directly
 * from a list of SyncMenuItem through a subclass that reaches the protected CreateMenu. That
 * subclass also replaces PerformItemClick, so each click is recorded as an action id instead of
 * running the base action. The assertions then check how each SyncMenuItem maps to a WinForms
 * item, and which clicks reach PerformItemClick.
 */
extern alias ContextMenu;

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ContextMenu::BelraTec.ContextMenu;
using ContextMenu::BelraTec.ContextMenu.RalleLinContextMenuService;
using Xunit;

namespace Tests
{
    public class ContextMenuTests
    {
        /// <summary>
        /// Subclassing is the only way in: CreateMenu and PerformItemClick are protected.
        /// </summary>
        class MenuUnderTest : GardaRixClient
        {
            public readonly List<string> Performed = new List<string>();

            public ToolStripItemCollection Build(List<SyncMenuItem> items)
            {
                var strip = new ContextMenuStrip();
                CreateMenu(items, strip.Items);
                return strip.Items;
            }

            protected override void PerformItemClick(List<string> paths, string actionId)
            {
                Performed.Add(actionId);
            }
        }

        public ContextMenuTests()
        {
            TestHome.Use();
        }

        [Fact]
        public void NoMenuWhileNoServiceAnswers()
        {
            // The SharpShell stub's QueryContextMenu gives null both when CanShowMenu answers
            // false and when CanShowMenu or CreateMenu throws, so this expectation covers either
            // path.
            Assert.Null(new GardaRixClient().QueryContextMenu(new[] { "/sync/a.txt" }));
        }

        [Fact]
        public void TheServicesItemsBecomeTheMenu()
        {
            var menu = new MenuUnderTest();
            var items = menu.Build(new List<SyncMenuItem>
            {
                new SyncMenuItem { DisplayName = "Share", Enabled = true, Checked = true, ActionId = "share", IconPath = "/no/such/icon.png", Children = new List<SyncMenuItem>() },
                new SyncMenuItem { DisplayName = "---", ActionId = "ignored", Children = new List<SyncMenuItem>() },
                new SyncMenuItem
                {
                    DisplayName = "More", Enabled = false, Children = new List<SyncMenuItem>
                    {
                        new SyncMenuItem { DisplayName = "History", Enabled = true, ActionId = "history", Children = new List<SyncMenuItem>() }
                    }
                }
            });

            Assert.Equal(3, items.Count);
            var share = (ToolStripMenuItem)items[0];
            Assert.Equal("Share", share.Text);
            Assert.True(share.Enabled);
            Assert.True(share.Checked);
            Assert.Null(share.Image);
            Assert.IsType<ToolStripSeparator>(items[1]);
            var more = (ToolStripMenuItem)items[2];
            Assert.False(more.Enabled);
            Assert.False(more.Checked);
            Assert.Equal("History", more.DropDownItems.Cast<ToolStripItem>().Single().Text);

            share.PerformClick();
            more.DropDownItems[0].PerformClick();
            // WinForms ignores PerformClick on a disabled item, so "More" is enabled first. This
            // way the final assertion proves that a parent holding only children and no ActionId
            // adds nothing, rather than that its click was swallowed.
            more.Enabled = true;
            more.PerformClick();
            Assert.Equal(new[] { "share", "history" }, menu.Performed);
        }
    }
}
