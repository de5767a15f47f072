/*
 * Provides a chart tooltip that picks its content template through ToolTipContentTemplateSelector
 * by default and hides itself when its content has nothing worth showing. Each time it opens, it
 * inspects the content's runtime type and sets Visibility before the base open logic runs. The
 * type checks here and in the selector run in the same order, so an object matching several types
 * is handled as the first one it matches.
 */
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Charts
{
    /// <summary>
    /// A custom tool tip that uses a custom template selector
    /// </summary>
    /// <seealso cref="System.Windows.Controls.ToolTip" />
    internal class CustomToolTip : System.Windows.Controls.ToolTip
    {
        #region constructor

        static CustomToolTip()
        {
            // Overrides the default for this type only, so every CustomToolTip without an explicit
            // selector shares this one selector instance; the change callback does nothing.
            ContentControl.ContentTemplateSelectorProperty.OverrideMetadata(typeof(CustomToolTip), new FrameworkPropertyMetadata(new ToolTipContentTemplateSelector(),
                                                                                                     delegate(DependencyObject o, DependencyPropertyChangedEventArgs args) { }));
        }

        public CustomToolTip()
        {
            // Implicit styles are looked up by exact type, so without this resource reference the
            // standard ToolTip style would not apply to this subclass.
            SetResourceReference(StyleProperty,typeof(System.Windows.Controls.ToolTip));

            MinWidth = 100;
            MaxWidth = 700;
            MaxHeight = 800;
        }

        #endregion

        protected override void OnOpened(RoutedEventArgs e)
        {
            var show = CanOpenToolTip();

            //We don't want to show a tooltip in the chart if it doesn't contain any content (this prevents the tooltip from animating
            //into view in the chart) so collapse it when there is nothing to show
            Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            
            base.OnOpened(e);
        }

        private bool CanOpenToolTip()
        {
            if (Content is string)
            {
                return !string.IsNullOrEmpty((string)Content);
            }

            // A boxed double also matches double?, so any numeric content is shown, including zero
            // and NaN.
            if (Content is double?)
            {
                return true;
            }

            var parameter = Content as ChartSeriesDataItem;
            if (parameter != null)
            {
                return !string.IsNullOrEmpty(parameter.Label) || !string.IsNullOrEmpty(parameter.Help) || !string.IsNullOrEmpty(parameter.ChangeStateToolTipText);
            }

            var image = Content as IWaveformViewModel;
            if (image != null)
            {
                var hasAlarmSet = image.ChangeStateInfo != null && !string.IsNullOrEmpty(image.ChangeStateInfo.ChangeStateToolTipText);
                return !string.IsNullOrEmpty(image.Label) || !string.IsNullOrEmpty(image.Help) || hasAlarmSet;
            }

            var viewModel = Content as IChartParameterViewModel;
            if (viewModel != null)
            {
                // Alarm text is read from the Tag, when it holds another parameter view model, as
                // well as from the view model itself; Help is not considered for this content
                // type.
                var tagViewModel = viewModel.Tag as IChartParameterViewModel;
                var hasAlarmSet = tagViewModel != null &&  !string.IsNullOrEmpty(tagViewModel.ChangeStateToolTipText);
                var hasToolTipSet = viewModel.ChangeStateToolTipText != null && !string.IsNullOrEmpty(viewModel.ChangeStateToolTipText);
                return !string.IsNullOrEmpty(viewModel.Label) ||  hasToolTipSet || hasAlarmSet;
            }

            var  labelHelpToolTipViewModel = Content as LabelHelpToolTipViewModel;
            if (labelHelpToolTipViewModel != null)
            {
                return !string.IsNullOrEmpty(labelHelpToolTipViewModel.Label) || !string.IsNullOrEmpty(labelHelpToolTipViewModel.Help);
            }

            var axisViewModel = Content as IAxisViewModel;
            if (axisViewModel != null)
            {
                return !string.IsNullOrEmpty(axisViewModel.Label) || !string.IsNullOrEmpty(axisViewModel.Help);
            }

            // Null or unrecognised content collapses the tooltip.
            return false;
        }
    }
}
