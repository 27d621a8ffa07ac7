/*
 * Checks how ActionItemMetadata orders entries and dispatches calls without a running GUI. Sub
 * actions are ordered by the number that starts their group and then by sort order, and sorting a
 * plain list follows the same comparison. A click action and a callback action each answer only
 * their own form of Invoke.
 */
using System.Collections.Generic;
using System.Linq;
using Lumos.GUI.GuiActions;
using Xunit;

namespace Lumos.Tests.GuiActions
{
    public class ActionItemMetadataTests
    {
        [Fact]
        public void MenuEntriesAreOrderedByGroupNumberThenSortNumber()
        {
            // the group separators of menus and strips follow this order
            var file = new ActionItemMetadata("ActMainMenu/File", "WM", "File", displayType: EActionItemDisplayType.MENU, sortOrder: 0, group: "Menu");
            // A group of int.MaxValue puts Exit last, and int.MaxValue - 1 puts Properties just
            // before it.
            file.AddSubAction(new ActionItemMetadata("ActExitProgramm", "WM", "Exit", sortOrder: 8, group: int.MaxValue + "_Menu_Exit"));
            file.AddSubAction(new ActionItemMetadata("ActSaveProjectAs", "WM", "Save As", sortOrder: 5, group: "02_Menu_Save"));
            file.AddSubAction(new ActionItemMetadata("ActProjectProperties", "WM", "Properties", sortOrder: 7, group: (int.MaxValue - 1) + "_Menu_Prop"));
            file.AddSubAction(new ActionItemMetadata("ActSaveProject", "WM", "Save", sortOrder: 4, group: "02_Menu_Save"));
            file.AddSubAction(new ActionItemMetadata("ActLoadProject", "WM", "Load", sortOrder: 2, group: "01_Menu_NewLoad"));
            // The group "3" has no suffix and still sorts by its number: between 02 and the large
            // groups.
            file.AddSubAction(new ActionItemMetadata("ActLayout", "WM", "Layout", sortOrder: 0, group: "3"));

            // Traced: group 01 gives Load, group 02 gives Save (sort 4) then Save As (sort 5),
            // then group 3, int.MaxValue - 1 and int.MaxValue.
            Assert.Equal(new[] { "ActLoadProject", "ActSaveProject", "ActSaveProjectAs", "ActLayout", "ActProjectProperties", "ActExitProgramm" },
                file.SubActions.Select(c => c.ActionID));
            // AddSubAction sets each child's Parent to the menu it was added to.
            Assert.All(file.SubActions, c => Assert.Same(file, c.Parent));

            var strip = new List<ActionItemMetadata>
            {
                new ActionItemMetadata("ActRefresh", "PE", "Refresh", "refresh", EActionItemDisplayType.TOOL_STRIP, 3, "-3_Edit"),
                new ActionItemMetadata("ActUp", "PE", "Up", "up", EActionItemDisplayType.TOOL_STRIP, 1, "-1_UpDown"),
                new ActionItemMetadata("ActCreateDirectory", "PE", "Dir", "dir", EActionItemDisplayType.TOOL_STRIP, 1, "-2_DIR"),
                new ActionItemMetadata("ActEdit", "PE", "Edit", "copy", EActionItemDisplayType.TOOL_STRIP, 1, "-3_Edit"),
            };
            strip.Sort();
            // Negative group numbers sort ascending (-3, -2, -1); inside group -3, Edit with sort
            // order 1 comes before Refresh with 3.
            Assert.Equal(new[] { "ActEdit", "ActRefresh", "ActCreateDirectory", "ActUp" }, strip.Select(c => c.ActionID));
        }

        [Fact]
        public void ClickAndCallbackAreDispatchedSeparately()
        {
            int clicks = 0;
            // A parameterless delegate makes this a click action: the sender and button form of
            // Invoke returns false and does not run it, while Invoke() runs it once.
            var click = new ActionItemMetadata("ActClick", "P", "Click", null, EActionItemDisplayType.MENU, 0, "", null, () => clicks++);
            Assert.True(click.IsClickSet);
            Assert.False(click.Invoke("s", EMouseButtons.Left, true));
            Assert.True(click.Invoke());
            Assert.Equal(1, clicks);

            var calls = new List<string>();
            // The four-argument callback gets the sender, the metadata, the button and the down
            // flag, and it runs on press and on release alike.
            var callback = new ActionItemMetadata("ActCallback", "P", "Callback", null, EActionItemDisplayType.MENU, 0, "", null,
                (sender, meta, buttons, down) => calls.Add(sender + "/" + meta.ActionID + "/" + buttons + "/" + down));
            Assert.False(callback.Invoke());
            Assert.True(callback.Invoke("s", EMouseButtons.Left, true));
            Assert.True(callback.Invoke("s", EMouseButtons.Left, false));
            Assert.Equal(new[] { "s/ActCallback/Left/True", "s/ActCallback/Left/False" }, calls);

            // the GUI converts WinForms buttons by casting
            Assert.Equal(EMouseButtons.Right, (EMouseButtons)(int)System.Windows.Forms.MouseButtons.Right);
            // IsChecked is null until ItemCheckedFunction is set, and then it returns that
            // function's result.
            Assert.Null(callback.IsChecked(null, "c", EActionContainerType.MENU_STRIP));
            callback.ItemCheckedFunction = (o, s, t) => s == "c";
            Assert.True(callback.IsChecked(null, "c", EActionContainerType.MENU_STRIP));
        }
    }
}
