/*
 * Toggle button whose only change is its default style key, so WPF uses the theme style keyed on
 * TableViewToggleButton.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Fdi.Ui.View.LayoutViews.Table
{
    public class TableViewToggleButton : ToggleButton
    {
        static TableViewToggleButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TableViewToggleButton),
                new FrameworkPropertyMetadata(typeof(TableViewToggleButton)));
        }
    }
}
