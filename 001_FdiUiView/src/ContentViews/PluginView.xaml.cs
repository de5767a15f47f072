/*
 * Shows a view model's Label as left-aligned, wrapping, size-12, normal-weight text in the default
 * TextBlock style; Text is copied once, so later Label changes are not shown.
 */
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.View.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.ContentViews
{
    sealed class TextView : TextBlock
    {

        public TextView(ITextViewModel viewModel)
        {
            SetResourceReference(StyleProperty, typeof(TextBlock));
            DataContext = viewModel;
            TextWrapping = TextWrapping.Wrap;
            HorizontalAlignment= HorizontalAlignment.Left;
            TextAlignment = TextAlignment.Left;
            Margin = new Thickness(0);
            Text = viewModel.Label;
            FontWeight = FontWeights.Normal;
            FontSize = 12;
        }
        
    }
}
