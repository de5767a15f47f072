/*
 * Builds a WPF button that runs a view model's action. A grid holds the icon in its first column
 * and the label in its second. The icon, the label, the command, the enabled state and the
 * visibility are all bound by path to the view model set as data context. The tooltip shows the
 * view model itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.ContentViews
{
    using Fdi.Ui.View.Charts;

    /// <summary>
    /// The button of an EDD action (method) in a layout: the action icon and label; a click runs the action.
    /// </summary>
    internal class ActionButtonView : System.Windows.Controls.Button
    {
        public ActionButtonView(IActionViewModel viewModel)
        {
            var panel = new System.Windows.Controls.Grid
            {
                HorizontalAlignment = HorizontalAlignment.Left
            };

            // The icon column takes the icon's width and the label column takes what is left, so a
            // long label is trimmed with an ellipsis instead of pushing the icon aside.
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Uses the style stored under the Button type, which an implicit style, matched by
            // exact type, would not apply to this subclass.
            SetResourceReference(StyleProperty, typeof(System.Windows.Controls.Button));
            // CreateSpecificCulture turns a neutral culture into a specific one, for example "de"
            // into "de-DE", before it becomes the language that bound values are formatted with.
            var language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CreateSpecificCulture(viewModel.CurrentCulture.Name).Name);
            this.SetValue(LanguageProperty, language);
            // Set before the bindings below, whose string paths are resolved against it by the
            // button and by its icon and label.
            this.DataContext = viewModel;

            var actionImage = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 13,
                Height = 13,
                Margin = new Thickness(0, 0, 5, 0)
            };
            actionImage.SetBinding(Image.SourceProperty, "ActionIcon");

            var label = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            label.SetBinding(TextBlock.TextProperty, nameof(viewModel.Label));

            System.Windows.Controls.Grid.SetColumn(label, 1);
            panel.Children.Add(actionImage);
            panel.Children.Add(label);
            this.Content = panel;

            this.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            this.Height = viewModel.LayoutSettings.HeightUnit;
            this.Padding = new Thickness(4, 2, 4, 2);
            this.SetBinding(CommandProperty, "ExecuteActionCommand");
            this.SetBinding(IsEnabledProperty, "IsEnabled");
            this.SetBinding(VisibilityProperty, "Visibility");

            var tooltip = new CustomToolTip();
            tooltip.SetBinding(ContentControl.ContentProperty, new Binding { Source = viewModel });
            ToolTipService.SetToolTip(this, tooltip);
            // Keeps the tooltip showing while the IsEnabled binding has disabled the button.
            this.SetValue(ToolTipService.ShowOnDisabledProperty, true);
        }
    }
}
