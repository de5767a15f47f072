using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews
{
    using Fdi.Ui.View.Charts;
    internal sealed class InLayoutMenuView : Button
    {
        private readonly IInLayoutMenuViewModel _viewModel;
        private readonly ContextMenu _contextMenu;
        private IEnumerable<LayoutUpdateHandlerBase.RenderedItem> _renderedItems;

        public InLayoutMenuView(IInLayoutMenuViewModel viewModel)
        {
            // A subclass of Button does not pick up the implicit Button style by itself, so the
            // style is looked up by the Button type key.
            SetResourceReference(StyleProperty, typeof(Button));
            _viewModel = viewModel;
            _viewModel.LayoutUpdated += (sender, args) => 
            {
                ProcessLayoutUpdate();
            };
            _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];

            DataContext = viewModel;
            SetBinding(VisibilityProperty, "Visibility");

            var layout = new Grid() { HorizontalAlignment = HorizontalAlignment.Stretch };
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            layout.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });

            var label = new TextBlock();
            label.SetBinding(TextBlock.TextProperty, "Label");
            layout.Children.Add(label);

            var arrowImage = new DrawingImage();
            arrowImage.Drawing = new GeometryDrawing { Geometry = Geometry.Parse("M4,5 L12,5 L8,10 z") };
            // The arrow brush follows the button's Foreground, so the arrow changes colour with
            // the label.
            var colorBinding = new Binding("Foreground") { Source = this };
            BindingOperations.SetBinding(arrowImage.Drawing, GeometryDrawing.BrushProperty, colorBinding);

            var arrow = new Image
            {
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Left,
                Width = 13,
                Height = 13,
                Source = arrowImage,
                Margin = new Thickness(0, 0, 5, 0)
            };
            Grid.SetColumn(arrow, 1);
            layout.Children.Add(arrow);

            Content = layout;
            HorizontalContentAlignment = HorizontalAlignment.Stretch;
            // Read once here; later changes to HeightUnit are not applied.
            Height = viewModel.LayoutSettings.HeightUnit;
            Padding = new Thickness(4, 2, 4, 2);

            var toolTip = new CustomToolTip();
            // With no path, the tooltip content is the view model itself.
            toolTip.SetBinding(ContentProperty, new Binding { Source = viewModel });
            ToolTipService.SetToolTip(this, toolTip);
            SetValue(ToolTipService.ShowOnDisabledProperty, true);

            ContextMenu = _contextMenu = new ContextMenu();
            // A left click opens the same context menu that a right click shows, so the menu opens
            // from either mouse button.
            Click += (sender, args) => { _contextMenu.IsOpen = true; };

            // Runs after the content and menu exist. Nothing is rendered while CurrentLayout is
            // null.
            ProcessLayoutUpdate();
        }

        private void ProcessLayoutUpdate()
        {
            if (_viewModel.CurrentLayout == null)
            {
                return;
            }

            // NOTE: This View is used by menus of style (INLINE or BUTTON). But the root one which are
            //       shared with the windows menu are always of type INLINE. So we only need to check the 
            //       top-level inline group to update the UI and ignore others because when they are updated,
            //       all other will be regenerated.
            if (_viewModel.MenuItemKind == MenuItemKind.Group)
            {
                // The handler matches the new layout against the items from the previous update.
                // Its result is kept so the next update can reuse those views.
                var layoutUpdateHandler = new InLayoutMenuUpdateHandler(this, _viewModel, _renderedItems);
                _renderedItems = layoutUpdateHandler.Execute();
            }
            else
            {
                // As menu items of style ITEM are replaced without disposal by the parent menu, for a ITEM menu, only 
                // the first layout update is actually refreshed.
                Items.Clear();
                // Reset so that a later update does not match against items that were just
                // cleared.
                _renderedItems = new LayoutUpdateHandlerBase.RenderedItem[0];
            }
        }

        public ItemCollection Items
        {
            get { return _contextMenu.Items; }
        }
    }
}
