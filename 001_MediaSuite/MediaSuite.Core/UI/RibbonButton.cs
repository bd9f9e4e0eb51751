/*
 * A button with a transparent background, no border and small padding, so it sits compactly in
 * list rows.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MediaSuite.Core.UI
{
    /// <summary>
    /// A flat button for list rows.
    /// </summary>
    public class RibbonButton : Button
    {
        public RibbonButton()
        {
            this.Background = Brushes.Transparent;
            this.BorderThickness = new Thickness(0);
            this.Padding = new Thickness(6, 2, 6, 2);
        }
    }
}
