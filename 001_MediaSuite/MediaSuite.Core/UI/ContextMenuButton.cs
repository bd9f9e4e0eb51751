/*
 * A button that, after the normal Click handling in base.OnClick, opens its ContextMenu anchored
 * below itself.
 */
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// A click opens the button's ContextMenu below it.
    /// </summary>
    public class ContextMenuButton : Button
    {
        protected override void OnClick()
        {
            base.OnClick();
            // Without a menu the button behaves as a plain button.
            if (this.ContextMenu != null)
            {
                this.ContextMenu.PlacementTarget = this;
                this.ContextMenu.Placement = PlacementMode.Bottom;
                this.ContextMenu.IsOpen = true;
            }
        }
    }
}
