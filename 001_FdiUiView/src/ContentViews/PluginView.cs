/*
 * Builds, entirely in code, a button that launches a plugin: a 13-pixel vector icon in an
 * auto-width column and the view model's Label in a star column, trimmed with an ellipsis.
 * Clicking runs LaunchUipCommand. Visibility and the tooltip follow the view model through
 * bindings, and the tooltip is shown even when the button is disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.ContentViews
{
    using Fdi.Ui.View.Charts;
    class PluginView : Button
    {
        public PluginView(IPluginViewModel viewModel)
        {
            DataContext = viewModel;

            // SetResourceReference picks up the default Button style as a dynamic resource, so the
            // button follows later changes to that resource.
            SetResourceReference(StyleProperty, typeof(Button));

            // Despite its name this is a Grid with two columns: the auto column fits the icon, and
            // the star column gives the label the remaining width, which lets CharacterEllipsis
            // trimming cut it.
            var parentStackPanel = new System.Windows.Controls.Grid() {HorizontalAlignment = HorizontalAlignment.Stretch};

            parentStackPanel.ColumnDefinitions.Add(new ColumnDefinition() {Width=new GridLength(1,GridUnitType.Auto)});
            parentStackPanel.ColumnDefinitions.Add(new ColumnDefinition() {Width=new GridLength(1,GridUnitType.Star)});

            var image = new DrawingImage();
            image.Drawing = new GeometryDrawing
            {
                Geometry = Geometry.Parse(
                    "M2,245 L23,240 L25,222 L61,222 L61,181 L43,181 L41,141 L21,141 L21,121 L43,121 L43,121 L43,102 L63,102 L63,81 L79,81 L79,124 L100,124 L100,139 L141,139 L141,121 L162,121 L162,80 L142,80 L142,60 L121,60 L121, 43 L143, 44 L143, 22 L162, 19 L162, 2 L180, 2 L180, 21 L200, 21 L200, 41 L222, 41 L221, 62 L241, 62 L241, 62 L241, 45 L241, 41 L262, 41 L262, 21 L300, 21 L300, 63 L319, 63 L319, 81 L300, 81 L300, 101 L262, 101 L262, 141 L280, 141 L280, 141 L280, 161 L280, 182 L302, 182 L302, 201 L281, 201 L281, 220 L241, 220 L241, 182 L222, 182 L222, 161 L202, 161 L202, 180 L162, 180 L162, 262 L201, 262 L202, 281 L180, 281 L181, 301 L161, 301 L161, 320 L141, 320 L141, 301 L122, 301 L121, 280 L102, 281 L102, 261 L80, 262 L80, 280 L61, 280 L61, 300 L23, 300 L22, 281 L21, 281 L5, 261 L1, 260 L3, 242 z")
            };

            // The icon's fill is bound to this button's Foreground, so it takes the text colour
            // and changes with it, for example when a style trigger alters Foreground.
            var binding = new Binding(nameof(Foreground)) {Source = this};
            BindingOperations.SetBinding(image.Drawing, GeometryDrawing.BrushProperty, binding);

            var i = new Image()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 13,
                Height = 13,
                Source = image,
                Margin = new Thickness(0, 0, 5, 0)
            };

            var textBlock = new TextBlock()
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                TextTrimming = TextTrimming.CharacterEllipsis
            };

            textBlock.SetBinding(TextBlock.TextProperty, nameof(IPluginViewModel.Label));
            // Column 1 is the star column; the image stays in the default column 0.
            System.Windows.Controls.Grid.SetColumn(textBlock, 1);

            parentStackPanel.Children.Add(i);
            parentStackPanel.Children.Add(textBlock);
            Content = parentStackPanel;

            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Height is read from the layout settings once, at construction, so later changes to
            // HeightUnit are not picked up.
            Height = viewModel.LayoutSettings.HeightUnit;
            Padding = new Thickness(4, 2, 4, 2);
            

            Command = viewModel.LaunchUipCommand;

            SetBinding(VisibilityProperty, nameof(IPluginViewModel.Visibility));
            Tag = "PlugInButton";

            var toolTip = new CustomToolTip();
            // A Binding with only Source set makes the whole view model the tooltip's content.
            toolTip.SetBinding(ContentProperty, new Binding() { Source = viewModel });
            ToolTipService.SetToolTip(this, toolTip);
            SetValue(ToolTipService.ShowOnDisabledProperty, true);
            
        }
    }
}
