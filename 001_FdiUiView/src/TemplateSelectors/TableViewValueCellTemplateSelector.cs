/*
 * Chooses the template of the value cell in a table row. It finds the row's TableViewRowPresenter,
 * either the container itself or its nearest visual ancestor. An edit template is then chosen only
 * when that row IsSelected and the parameter is writable. Menu items show
 * MenuItemViewModelTemplate, except ActionTreeMenu items, which show NullDataTemplate. Every
 * lookup runs FindResource on the row presenter instead of the container. Null is returned when no
 * row presenter is found, when the item is not a ViewModelBase, for unknown template types, or
 * when a view model lacks the interface its type needs.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdi.Ui.View.LayoutViews.Table;
using Fdi.Ui.ViewModel;
using Fdi.Ui.ViewModel.PendingAction;
#endregion

namespace Fdi.Ui.View.TemplateSelectors
{
    internal class TableViewValueCellTemplateSelector : DataTemplateSelector
    {
        #region Instance Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement parent = container as FrameworkElement;
            // The container may itself be the row presenter; otherwise the visual tree is walked
            // upward from it.
            TableViewRowPresenter rowPresenter = parent as TableViewRowPresenter ??
                                                 FindAncestor<TableViewRowPresenter>(parent);
            var viewModelBase = item as ViewModelBase;
            // Both a row presenter, which supplies resources and selection state, and a
            // ViewModelBase item are required.
            if (rowPresenter == null || viewModelBase == null)
            {
                return null;
            }
            if (viewModelBase is IMenuItemViewModel menuItemViewModel)
            {
                // ActionTreeMenu items show no value, and every other menu kind uses the menu item
                // template.
                if (menuItemViewModel.MenuItemKind == MenuItemKind.ActionTreeMenu)
                {
                    return rowPresenter.FindResource("NullDataTemplate") as DataTemplate;
                }
                return rowPresenter.FindResource("MenuItemViewModelTemplate") as DataTemplate;
            }
            else if (viewModelBase is IParameterViewModelBase param)
            {
                switch (param.UiTemplateType)
                {
                    // The edit template needs the row to be selected and the parameter to be
                    // enabled; otherwise the display template is used.
                    case UiTemplateType.Enumerated:
                        return rowPresenter.IsSelected && param.IsEnabled
                                   ? rowPresenter.FindResource("EnumeratedParameterCellEditDataTemplate") as DataTemplate
                                   : rowPresenter.FindResource("EnumeratedParameterCellDataTemplate") as DataTemplate;
                    // Unlike its neighbours, this case checks only selection, so a selected row
                    // gets the bit-enumeration edit template even when the parameter is disabled.
                    case UiTemplateType.BitEnumeration:
                        return rowPresenter.IsSelected
                                   ? rowPresenter.FindResource("BitEnumerationParameterCellEditDataTemplate") as
                                         DataTemplate
                                   : rowPresenter.FindResource("BitEnumerationParameterCellDataTemplate") as DataTemplate;
                    case UiTemplateType.Date:
                    case UiTemplateType.Time:
                    case UiTemplateType.TimeAndDate:
                    case UiTemplateType.Duration:
                    case UiTemplateType.TimeValue:
                        return rowPresenter.IsSelected && param.IsEnabled
                                   ? rowPresenter.FindResource("DateTimeParamterCellEditDataTemplate") as DataTemplate
                                   : rowPresenter.FindResource("DateTimeParamterCellDataTemplate") as DataTemplate;
                    // Password always uses its edit template, whatever the selection.
                    case UiTemplateType.Password:
                        return rowPresenter.FindResource("PasswordParameterCellEditDataTemplate") as DataTemplate;
                    case UiTemplateType.Boolean:
                        return rowPresenter.IsSelected && param.IsEnabled
                                   ? rowPresenter.FindResource("BooleanParameterCellEditDataTemplate") as DataTemplate
                                   : rowPresenter.FindResource("BooleanParameterCellDataTemplate") as DataTemplate;
                    case UiTemplateType.Int32:
                    case UiTemplateType.Int16:
                    case UiTemplateType.Int64:
                    case UiTemplateType.UInt16:
                    case UiTemplateType.UInt32:
                    case UiTemplateType.String:
                        // Here IsReadOnly is checked instead of IsEnabled. An unselected row or a
                        // read-only parameter shows the display template.
                        if (!rowPresenter.IsSelected || param.IsReadOnly)
                        {
                            return rowPresenter.FindResource("StringOrNumericParameterCellDataTemplate") as DataTemplate;
                        }
                        // A selected, writable parameter must implement IStringParameterViewModel.
                        // Non-null Options then selects the template with options; for example, a
                        // selected writable String with Options null gets the plain edit template.
                        if (!(param is IStringParameterViewModel stringParam))
                        {
                            return null;
                        }
                        bool opt = stringParam.Options != null;
                        return GetStringOrNumericParameterDataTemplate(opt, rowPresenter);
                    case UiTemplateType.Single:
                    case UiTemplateType.Double2:
                    case UiTemplateType.Float4:
                    case UiTemplateType.Double4:
                        // Same rule as the string case, but the parameter must implement
                        // INumericParameterViewModel.
                        if (!rowPresenter.IsSelected || param.IsReadOnly)
                        {
                            return rowPresenter.FindResource("StringOrNumericParameterCellDataTemplate") as DataTemplate;
                        }
                        if (!(param is INumericParameterViewModel doubleParam))
                        {
                            return null;
                        }
                        bool selectTemplateWithOptions = doubleParam.Options != null;

                        return GetStringOrNumericParameterDataTemplate(selectTemplateWithOptions, rowPresenter);
                    case UiTemplateType.Octet:
                        // Octet parameters follow the same selection and read-only rule but never
                        // get the options template.
                        if (!rowPresenter.IsSelected || param.IsReadOnly)
                        {
                            return rowPresenter.FindResource("StringOrNumericParameterCellDataTemplate") as DataTemplate;
                        }
                        if (!(param is IOctetParameterViewModel))
                        {
                            return null;
                        }
                        return GetStringOrNumericParameterDataTemplate(false, rowPresenter);
                    default:
                        return null;
                }
            }

            // A ViewModelBase that is neither a menu item nor a parameter shows NullDataTemplate.
            return rowPresenter.FindResource("NullDataTemplate") as DataTemplate;
        }

        /// <summary>
        /// True selects the string-or-numeric template with options and false the plain edit
        /// template, both looked up from the row presenter.
        /// </summary>
        private DataTemplate GetStringOrNumericParameterDataTemplate(bool selectTemplateWithOptions, FrameworkElement parent)
        {
            if (!selectTemplateWithOptions)
            {
                return parent.FindResource("StringOrNumericParameterCellEditDataTemplate") as DataTemplate;
            }
            return parent.FindResource("StringOrNumericParameterWithOptionsCellEditDataTemplate") as DataTemplate;
        }
        /// <summary>
        /// Starts with the parent of the given object, not the object itself, and climbs until it
        /// finds a T. It returns null on reaching the root of the visual tree.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject dependencyObject) where T : class
        {
            DependencyObject target = dependencyObject;
            do
            {
                target = VisualTreeHelper.GetParent(target);
            } while (target != null && !(target is T));
            return target as T;
        }
        #endregion
    }
}
