using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews.Table
{
    /// <summary>
    /// Row presenter that reacts to selection by refreshing the content of a parameter row.
    /// </summary>
    public class TableViewRowPresenter : GridViewRowPresenter
    {
        public TableViewRowPresenter()
        {
            // The style is looked up under the base type's key, so the rows use the default
            // GridViewRowPresenter style.
            SetResourceReference(StyleProperty, typeof(GridViewRowPresenter));
        }

        /// <summary>
        /// Gets or sets value which determines whether the current is selected in scope of TreeListView control.
        /// </summary>
        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        /// <summary>
        /// Identifies the IsSelected dependency property.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(TableViewRowPresenter),
                new UIPropertyMetadata(OnIsSelectedChanged));

        /// <summary>
        /// Called when IsSelected changed.
        /// </summary>
        private static void OnIsSelectedChanged(DependencyObject source, DependencyPropertyChangedEventArgs e)
        {
            var row = source as TableViewRowPresenter;
            if (row != null)
            {
                //Scenario: In case of parameter view model sequence whose elements are not expanded, 
                //The second time selection can't cause enumeration sub-elements to re-render because ui-template is cached
                //This forces it to be shown, similar to the table item view model behavior
                var paramVm = row.Content as IParameterViewModelBase;
                if (paramVm != null)
                {
                    // Table item rows are excluded. Other parameter rows have their content
                    // cleared and set again, which makes WPF apply the template again.
                    if (paramVm.UiTemplateType != UiTemplateType.TableItem)
                    {
                        row.Content = null;
                        row.Content = paramVm;
                    }
                }
            }
        }
    }
}
