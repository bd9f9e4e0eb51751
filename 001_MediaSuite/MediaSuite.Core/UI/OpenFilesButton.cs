/*
 * A button that shows a multi-select file dialog filtered to common video and audio extensions. It
 * passes the chosen paths to FilesOpened through OpenFilesEventArgs.
 */
using System;
using System.Windows.Controls;
using Microsoft.Win32;

namespace MediaSuite.Core.UI
{
    public class OpenFilesEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the dialog's FileNames, the full paths the user chose.
        /// </summary>
        public string[] Files { get; private set; }

        public OpenFilesEventArgs(string[] files)
        {
            this.Files = files;
        }
    }

    /// <summary>
    /// Opens a file dialog for video and audio files and raises FilesOpened with the chosen files.
    /// </summary>
    public class OpenFilesButton : Button
    {
        public event EventHandler<OpenFilesEventArgs> FilesOpened;

        public OpenFilesButton()
        {
            this.Content = "Open...";
        }

        protected override void OnClick()
        {
            base.OnClick();
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Multiselect = true;
            // The filter is pairs of description and pattern separated by '|'. The second pair
            // lets the user choose any file, so handlers should not assume a media extension.
            dialog.Filter = "Video and audio files|*.mp4;*.m4v;*.mov;*.avi;*.wmv;*.mkv;*.webm;*.flv;*.mpg;*.mpeg;*.3gp;*.mp3;*.wav;*.m4a;*.aac;*.flac;*.ogg;*.wma|All files|*.*";
            // Cancelling raises nothing.
            if (dialog.ShowDialog() == true)
            {
                EventHandler<OpenFilesEventArgs> handler = this.FilesOpened;
                if (handler != null)
                {
                    handler(this, new OpenFilesEventArgs(dialog.FileNames));
                }
            }
        }
    }
}
