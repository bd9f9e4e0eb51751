using System.Windows.Controls;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// A document the main window hosts; the host calls OnDocumentLoaded once it is shown and
    /// OnDocumentClosed when it closes.
    /// </summary>
    public class DocumentControl : UserControl
    {
        public virtual void OnDocumentLoaded()
        {
        }

        public virtual void OnDocumentClosed()
        {
        }
    }
}
