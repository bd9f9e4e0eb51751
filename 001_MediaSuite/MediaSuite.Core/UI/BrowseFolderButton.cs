/*
 * A button that shows a folder picker when clicked. Only if the user confirms does it store the
 * chosen path in TextDisplay and then raise FolderSelected.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// Opens a folder dialog; the chosen folder goes to TextDisplay, then FolderSelected is raised.
    /// </summary>
    public class BrowseFolderButton : Button
    {
        public event EventHandler FolderSelected;

        public string TextDisplay { get; private set; }

        public BrowseFolderButton()
        {
            this.Content = "Browse...";
        }

        protected override void OnClick()
        {
            base.OnClick();
            OpenFolderDialog dialog = new OpenFolderDialog();
            // ShowDialog returns a nullable bool. Cancelling or closing the dialog leaves
            // TextDisplay unchanged and raises nothing.
            if (dialog.ShowDialog() == true)
            {
                this.TextDisplay = dialog.FolderName;
                EventHandler handler = this.FolderSelected;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }
    }
}
