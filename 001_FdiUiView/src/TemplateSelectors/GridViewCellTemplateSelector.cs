/*
 * Display-mode counterpart of the editing selector: it maps UiTemplateType to a template and
 * ignores IsEnabled and options. Integer, string, floating and octet types all share
 * StringOrNumericParameterCellDataTemplate. Variants get VariantDataTemplate, and other items get
 * NullDataTemplate. Resources are found from the container with FindResource.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

#endregion

namespace Fdi.Ui.View.TemplateSelectors
{
    internal class GridViewCellTemplateSelector : DataTemplateSelector
    {
        #region Instance Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement parent = container as FrameworkElement;

            // Without a FrameworkElement there is nothing to search resources from, so null is
            // returned.
            if (parent == null)
            {
                return null;
            }
            if (item is IParameterViewModelBase param)
            {
                switch (param.UiTemplateType)
                {
                    case UiTemplateType.Enumerated:
                        return parent.FindResource("EnumeratedParameterCellDataTemplate") as DataTemplate;
                    case UiTemplateType.BitEnumeration:
                        return parent.FindResource("BitEnumerationParameterCellDataTemplate") as DataTemplate;
                    case UiTemplateType.Date:
                    case UiTemplateType.Time:
                    case UiTemplateType.TimeAndDate:
                    case UiTemplateType.Duration:
                    case UiTemplateType.TimeValue:
                        return parent.FindResource("DateTimeParamterCellDataTemplate") as DataTemplate;
                    // Password uses its edit template even in display mode, the same key the
                    // editing selector returns.
                    case UiTemplateType.Password:
                        return parent.FindResource("PasswordParameterCellEditDataTemplate") as DataTemplate;
                    case UiTemplateType.Boolean:
                        return parent.FindResource("BooleanParameterCellDataTemplate") as DataTemplate;
                    case UiTemplateType.Int32:
                    case UiTemplateType.Int16:
                    case UiTemplateType.Int64:
                    case UiTemplateType.UInt16:
                    case UiTemplateType.UInt32:
                    case UiTemplateType.String:
                    case UiTemplateType.Single:
                    case UiTemplateType.Double2:
                    case UiTemplateType.Float4:
                    case UiTemplateType.Double4:
                    case UiTemplateType.Octet:
                        return parent.FindResource("StringOrNumericParameterCellDataTemplate") as DataTemplate;
                    // Template types without a case get no template, unlike non-parameter items,
                    // which get NullDataTemplate below.
                    default:
                        return null;
                }
            }
            else if (item is IVariantViewModel)
            {
                return parent.FindResource("VariantDataTemplate") as DataTemplate;
            }

            // Reached for items that are neither parameters nor variants, including null.
            return parent.FindResource("NullDataTemplate") as DataTemplate;
        }
        #endregion
    }
}
