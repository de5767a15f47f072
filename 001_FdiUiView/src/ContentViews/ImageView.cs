/*
 * Shows an image view model's picture as content, either as a plain Image or wrapped in a
 * transparent button that runs the view model's link command. The content is rebuilt on the view
 * model's LayoutUpdated event and swapped when ImageLinkType changes. It also reports through
 * ColumnCount and ColumnCountChanged how many layout columns the image needs. The count is one
 * when inline and null at group nesting zero. Otherwise it is the smallest number of columns,
 * widened by group nesting and gutters, that fits the image width, capped at the maximum column
 * count.
 */
namespace Fdi.Ui.View.ContentViews
{
    using Fdi.Ui.View.Charts;
    using System;
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;

    using Fdi.Ui.View.Controls;
    using Fdi.Ui.ViewModel;

    internal class ImageView : ContentControl, IIntegratedUidLayout
    {
        private readonly IImageViewModel _viewModel;
        /// <summary>
        /// Null means no column count is claimed, which UpdateColumnCount sets at group nesting
        /// zero.
        /// </summary>
        private int? _columnCount;

        public ImageView(IImageViewModel viewModel)
        {
            _viewModel = viewModel;
            _viewModel.PropertyChanged += OnPropertyChanged;
            viewModel.LayoutUpdated += (s, e) => this.OnLayoutUpdated();
            // Builds the initial content immediately instead of waiting for the first
            // LayoutUpdated event.
            this.OnLayoutUpdated();
            this.UpdateColumnCount();
            // The path bindings (Visibility here, AnimatedImageSource in CreateImage) resolve
            // against this view model through the data context.
            this.DataContext = viewModel;
            this.SetBinding(VisibilityProperty, new Binding("Visibility"));
            var tooltip = new CustomToolTip();
            // With a Source and no Path, the tooltip's content is the view model object itself.
            tooltip.SetBinding(ContentControl.ContentProperty, new Binding { Source = viewModel });
            ToolTipService.SetToolTip(this, tooltip);
            this.SetValue(ToolTipService.ShowOnDisabledProperty, true);
            this.VerticalAlignment = VerticalAlignment.Center;
            this.HorizontalAlignment = viewModel.ImageAlignment;
            this.HorizontalContentAlignment = viewModel.ImageAlignment;
            if (_viewModel.IsInline)
            {
                this.ColumnCount = 1;
            }
        }

        private void OnLayoutUpdated()
        {
            if (_viewModel.IsInline)
            {
                this.ColumnCount = 1;
            }
            else
            {
                this.MaxWidth = double.PositiveInfinity;
            }

            // Content is recreated on every layout update: NONE gives a plain image, any other
            // link type a button around the image.
            this.Content = _viewModel.ImageLinkType == ImageLinkType.NONE ? (UIElement)this.CreateImage() : this.CreateHyperLinkWithImage();
            this.HorizontalAlignment = _viewModel.ImageAlignment;
            this.HorizontalContentAlignment = _viewModel.ImageAlignment;
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            if (eventArgs.PropertyName == "AnimatedImageSource")
            {
                this.UpdateColumnCount();
            }

            if (eventArgs.PropertyName == "ImageLinkType")
            {
                // Content is replaced only when its kind (Button or Image) no longer matches the
                // link type, so an unchanged kind keeps the existing element.
                if (this.Content is Button && _viewModel.ImageLinkType == ImageLinkType.NONE)
                {
                    this.Content = this.CreateImage();
                }

                if (this.Content is Image && _viewModel.ImageLinkType != ImageLinkType.NONE)
                {
                    this.Content = this.CreateHyperLinkWithImage();
                }
            }
        }

        private void UpdateColumnCount()
        {
            if (_viewModel.IsInline)
            {
                this.ColumnCount = 1;
                return;
            }

            var layoutContext = _viewModel.ParentViewModel.LayoutContext;
            if (layoutContext.GroupNesting == 0)
            {
                this.ColumnCount = null;   
                return;
            }

            if (_viewModel.AnimatedImageSource == null)
            {
                this.ColumnCount = 1;
                return;
            }

            var layoutSettings = _viewModel.LayoutSettings;
            // Example: minimum width 200, nesting 2, frame space 10 gives 220; with gutter 20 and
            // image width 500, the loop checks 220, then 460, then 700, and returns 3.
            var actualColumnWidth = layoutSettings.MinimumColumnWidth + layoutContext.GroupNesting * layoutSettings.HorizontalSpaceOfGroupFrame;
            double horizontalSpaceForColumn = actualColumnWidth;
            var widthOfImage = _viewModel.AnimatedImageSource.Width;
            for (var index = 1; index <= layoutSettings.MaximumColumnCount; ++index)
            {
                if (widthOfImage <= horizontalSpaceForColumn)
                {
                    this.ColumnCount = index;
                    return;
                }

                horizontalSpaceForColumn += actualColumnWidth + layoutSettings.Gutter;
            }

            // An image wider than the maximum number of columns still claims only the maximum.
            this.ColumnCount = layoutSettings.MaximumColumnCount;
        }
        
        private System.Windows.Controls.Image CreateImage()
        {
            // Uniform keeps the aspect ratio; DownOnly lets the image shrink to fit but never
            // enlarges it beyond its source size.
            var image = new System.Windows.Controls.Image { Stretch = Stretch.Uniform, StretchDirection = StretchDirection.DownOnly };
            image.SetBinding(System.Windows.Controls.Image.SourceProperty, "AnimatedImageSource");
            return image;
        }

        private Button CreateHyperLinkWithImage()
        {
            // Transparent brushes and a thin bottom border keep the button looking like the bare
            // image with a hand cursor.
            var hyperlink = new Button { Command = _viewModel.ExecuteLinkCommand, BorderThickness = new Thickness(0, 0, 0, 1), BorderBrush = Brushes.Transparent, Background = Brushes.Transparent, Cursor = Cursors.Hand };
            hyperlink.Content = this.CreateImage();
            // The button's enabled state follows this control's IsEnabled.
            hyperlink.SetBinding(UIElement.IsEnabledProperty, new Binding { Source = this, Path = new PropertyPath("IsEnabled") });
            // Dynamic resource reference, so the style is looked up in the element tree and
            // follows later resource changes.
            hyperlink.SetResourceReference(StyleProperty, "ImageButtonStyle");
            return hyperlink;
        }
        
        public bool SpanRow
        {
            get
            {
                return !_viewModel.IsInline;
            }
        }

        public int? ColumnCount
        {
            get
            {
                return _columnCount;
            }

            set
            {
                // Nullable comparison treats two nulls as equal, so ColumnCountChanged fires only
                // on a real change.
                if (_columnCount == value)
                {
                    return;
                }

                _columnCount = value;
                var ev = this.ColumnCountChanged;
                if (ev != null)
                {
                    ev(this, System.EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raised by the ColumnCount setter with empty arguments whenever the stored count changes.
        /// </summary>
        public event System.EventHandler ColumnCountChanged;
    }
}
