/*
 * Builds a button in code that shows a small vector icon beside the view model's label and runs
 * the view model's open-window command when clicked. Culture, height and command are read from the
 * view model once, while the label text and visibility are bound to it and follow later changes.
 * The icon's brush is bound to the button's own Foreground, and a tooltip shows the view model
 * even while the button is disabled.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using System.Windows.Media;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.ContentViews
{
    using Fdi.Ui.View.Charts;
    internal class WindowButtonView : System.Windows.Controls.Button
    {
        public WindowButtonView(IWindowButtonViewModel viewModel)
        {
			var panel = new System.Windows.Controls.Grid
			{
				HorizontalAlignment = HorizontalAlignment.Left
			};

			// The icon goes in this auto-sized column; the label, moved to column 1 below, gets
			// the star column with the remaining width.
			panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			panel.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star)});

			// Implicit styles match the exact type, so without this reference the derived class
			// would not pick up the default Button style.
			SetResourceReference(StyleProperty, typeof(System.Windows.Controls.Button));
			// CreateSpecificCulture turns a neutral name into a specific one, e.g. "de" becomes
			// "de-DE", before it is used as the Language.
			var language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CreateSpecificCulture(viewModel.CurrentCulture.Name).Name);
            this.SetValue(LanguageProperty, language);
			this.DataContext = viewModel;
			
			var label = new System.Windows.Controls.TextBlock()
			{
				VerticalAlignment = VerticalAlignment.Center,
				TextTrimming = TextTrimming.CharacterEllipsis
			};

			var image = new DrawingImage();
			image.Drawing = new GeometryDrawing
			{
				Geometry = Geometry.Parse("F1 M 44.3333,19L 57,19L 57,31.6667L 52.25,36.4167L 52.25,27.7083L 34.8333,45.125L 30.875,41.1667L 48.2917,23.75L 39.5833,23.75L 44.3333,19 Z M 19,25.3333L 42.75,25.3333L 38,30.0833L 23.75,30.0833L 23.75,52.25L 45.9167,52.25L 45.9167,38L 50.6667,33.25L 50.6667,57L 19,57L 19,25.3333 Z")
			};

			// Bind the launch image color to the button foreground color.
			var launchImageForegroundBinding = new Binding("Foreground")
			{
				Source = this
			};
			// Because the source is the button itself, the icon recolors whenever a style or
			// trigger changes Foreground.
			BindingOperations.SetBinding(image.Drawing, GeometryDrawing.BrushProperty, launchImageForegroundBinding);

			var launchImage = new System.Windows.Controls.Image
			{
				VerticalAlignment = VerticalAlignment.Center,
				HorizontalAlignment = HorizontalAlignment.Left,
				Width = 13,
				Height = 13,
				Source = image,
				Margin = new Thickness(0, 0, 5, 0)
			};

			label.SetBinding(System.Windows.Controls.TextBlock.TextProperty, nameof(viewModel.Label));

			System.Windows.Controls.Grid.SetColumn(label, 1);
			panel.Children.Add(launchImage);
			panel.Children.Add(label);
            this.Content = panel;

			this.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Stretch;
			// The height is copied once and does not follow later layout setting changes.
			this.Height = viewModel.LayoutSettings.HeightUnit;
			this.Padding = new Thickness(4, 2, 4, 2);
			this.Command = viewModel.OpenWindowCommand;

			this.SetBinding(VisibilityProperty, "Visibility");

			var tooltip = new CustomToolTip();
			tooltip.SetBinding(System.Windows.Controls.ContentControl.ContentProperty, new Binding { Source = viewModel });
			ToolTipService.SetToolTip(this, tooltip);
			// The button is disabled while the command cannot execute, so this keeps the tooltip
			// showing in that state too.
			this.SetValue(ToolTipService.ShowOnDisabledProperty, true);			
        }
    }
}
