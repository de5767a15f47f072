/*
 * Chooses the template of a grid cell in edit mode from the parameter's UiTemplateType and its
 * IsEnabled flag. For most types a disabled parameter gets the display template and an enabled one
 * the edit template. Some types refine this choice by their options list or their diagnostic
 * class. Variants get VariantDataTemplate, and other items get NullDataTemplate. Null is returned
 * for an unknown template type or a view model lacking the interface its type needs. Templates are
 * found with FindResource from the container, which searches the container and then its ancestors
 * and the application resources.
 */
#region Using Directives

using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

#endregion

namespace Fdi.Ui.View.TemplateSelectors
{
    internal class GridViewCellEdittingTemplateSelector : DataTemplateSelector
    {
        #region Instance Methods

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            FrameworkElement parent = container as FrameworkElement;

            // Without a FrameworkElement there is nothing to search resources from, so no template
            // is chosen.
            if (parent == null)
            {
                return null;
            }
            if (item is IParameterViewModelBase param)
            {
                switch (param.UiTemplateType)
                {
                    case UiTemplateType.Enumerated:
                        return param.IsEnabled
                                   ? parent.FindResource("EnumeratedParameterCellEditDataTemplate") as DataTemplate
                                   : parent.FindResource("EnumeratedParameterCellDataTemplate") as DataTemplate;
                    // Disabled parameters get the display template. Enabled ones get the
                    // diagnostic edit template when Class has a value that includes the Diagnostic
                    // flag; a Class without a value counts as not diagnostic.
                    case UiTemplateType.BitEnumeration:
                        if (!param.IsEnabled)
                        {
                            return parent.FindResource("BitEnumerationParameterCellDataTemplate") as DataTemplate;
                        }
                        if (param.Class.HasValue && EnumExtensions.HasFlag(param.Class.Value, Fdi.Ui.DataModel.ParameterClassT.Diagnostic))
                        {
                            return parent.FindResource("DiagnosticBitEnumerationParameterCellEditDataTemplate")
                                   as DataTemplate;
                        }
                        return parent.FindResource("BitEnumerationParameterCellEditDataTemplate") as DataTemplate;
                    case UiTemplateType.Date:
                    case UiTemplateType.Time:
                    case UiTemplateType.TimeAndDate:
                    case UiTemplateType.Duration:
                    case UiTemplateType.TimeValue:
                        return param.IsEnabled
                                   ? parent.FindResource("DateTimeParamterCellEditDataTemplate") as DataTemplate
                                   : parent.FindResource("DateTimeParamterCellDataTemplate") as DataTemplate;
                    // Password has only one template and ignores IsEnabled.
                    case UiTemplateType.Password:
                        return parent.FindResource("PasswordParameterCellEditDataTemplate") as DataTemplate;
                    case UiTemplateType.Boolean:
                        return param.IsEnabled
                                   ? parent.FindResource("BooleanParameterCellEditDataTemplate") as DataTemplate
                                   : parent.FindResource("BooleanParameterCellDataTemplate") as DataTemplate;
                    case UiTemplateType.Int32:
                    case UiTemplateType.Int16:
                    case UiTemplateType.Int64:
                    case UiTemplateType.UInt16:
                    case UiTemplateType.UInt32:
                    // Integer and string types must implement IStringParameterViewModel, or no
                    // template is returned. For example, an enabled Int32 with non-null Options
                    // gets the template with options. A disabled one with Options still gets the
                    // plain edit template, because only the options choice depends on IsEnabled
                    // here.
                    case UiTemplateType.String:
                        if (!(param is IStringParameterViewModel stringParam))
                        {
                            return null;
                        }
                        bool selectTemplateWithOptions = stringParam.Options != null && param.IsEnabled;

                        return GetStringOrNumericParameterDataTemplate(selectTemplateWithOptions, parent);
                    // Octet needs IOctetParameterViewModel and never uses the options template.
                    case UiTemplateType.Octet:
                        if (!(param is IOctetParameterViewModel))
                        {
                            return null;
                        }
                        return GetStringOrNumericParameterDataTemplate(false, parent);
                    // Floating-point types must implement INumericParameterViewModel, and the
                    // options template follows the same rule as for strings: non-null Options and
                    // enabled.
                    case UiTemplateType.Single:
                    case UiTemplateType.Double2:
                    case UiTemplateType.Float4:
                    case UiTemplateType.Double4:
                        if (!(param is INumericParameterViewModel doubleParam))
                        {
                            return null;
                        }
                        bool sel = doubleParam.Options != null && param.IsEnabled;

                        return GetStringOrNumericParameterDataTemplate(sel, parent);
                    // Template types without a case get no template.
                    default:
                        return null;
                }
            }
            else if (item is IVariantViewModel)
            {
                return parent.FindResource("VariantDataTemplate") as DataTemplate;
            }

            // Items that are neither parameters nor variants, including null, show as
            // NullDataTemplate.
            return parent.FindResource("NullDataTemplate") as DataTemplate;
        }

        /// <summary>
        /// Shared by string, integer, floating and octet cells: true selects the template with
        /// options, false the plain edit template.
        /// </summary>
        private DataTemplate GetStringOrNumericParameterDataTemplate(bool selectTemplateWithOptions, FrameworkElement parent)
        {
            if (!selectTemplateWithOptions)
            {
                return parent.FindResource("StringOrNumericParameterCellEditDataTemplate") as DataTemplate;
            }
            return parent.FindResource("StringOrNumericParameterWithOptionsCellEditDataTemplate") as DataTemplate;
        }
        #endregion
    }
}
