/*
 * Hosts one device parameter in a ContentControl whose ContentTemplate is chosen from the view
 * model's UiTemplateType, using templates looked up in the resources that InitializeComponent
 * loads. The constructor makes the first choice. PropertyChanged handlers later switch string and
 * numeric parameters between the plain and options templates, and bit enumerations between
 * single-bit and multi-bit layouts. Checkbox and combobox handlers in those templates turn user
 * input into a PrepareModification call, whose callback passes the new value to
 * CompleteModification once the view model is in the expected state. A nested automation peer puts
 * a custom peer in place of each TextBlock child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Fdi.Ui.DataModel;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.ContentViews
{
    public partial class ParameterView : ContentControl
    {
        /// <summary>
        /// Dependency property with a null default, so no label template is set unless one is
        /// assigned or bound.
        /// </summary>
        public static readonly DependencyProperty LabelTemplateProperty = DependencyProperty.Register(nameof(LabelTemplate), typeof(DataTemplate), typeof(ParameterView), new PropertyMetadata(null));

        public DataTemplate LabelTemplate
        {
            get { return (DataTemplate) GetValue(LabelTemplateProperty); }
            set { SetValue(LabelTemplateProperty, value); }
        }

        /// <summary>
        /// Builds the view for one parameter view model; a UiTemplateType with no case below leaves
        /// ContentTemplate null.
        /// </summary>
        public ParameterView(IParameterViewModelBase viewModel)
        {
            // DataContext is set before InitializeComponent so the XAML bindings resolve against
            // the view model as soon as they are created.
            DataContext = viewModel;

            InitializeComponent();

            // Template selection must come after InitializeComponent, because FindResource looks
            // the keys up in the resources it loads; FindResource throws if a key is not found,
            // and the as cast yields null if the resource is not a DataTemplate.
            switch (viewModel.UiTemplateType)
            {
                case UiTemplateType.Enumeration:
                    ContentTemplate = FindResource("EnumerationDataTemplate") as DataTemplate;
                    break;
                case UiTemplateType.BitEnumeration:
                    var bitEnumerationViewModel = viewModel as IBitEnumerationViewModel;
                    SelectBitEnumeratedParameterdDataTemplate(bitEnumerationViewModel);
                    // Re-selects the layout whenever one of the three properties that
                    // SelectBitEnumeratedParameterdDataTemplate reads changes; a change to the
                    // group-box layout setting alone does not trigger a new selection.
                    bitEnumerationViewModel.PropertyChanged += (sender, args) =>
                    {
                        if ((args.PropertyName == nameof(IBitEnumerationViewModel.BitEnumDescriptions)) ||
                            (args.PropertyName == nameof(IParameterViewModelBase.Class)) ||
                            (args.PropertyName == nameof(IParameterViewModelBase.IsLabelVisible)))
                        {
                            SelectBitEnumeratedParameterdDataTemplate(bitEnumerationViewModel);
                        }
                    };
                    break;
                case UiTemplateType.DayTime:
                case UiTemplateType.Time:
                case UiTemplateType.Date:
                case UiTemplateType.ScaledTime:
                case UiTemplateType.ScaledDate:
                case UiTemplateType.Duration:
                case UiTemplateType.TimeValue:
                    ContentTemplate = FindResource("DateTimeDataTemplate") as DataTemplate;
                    break;
                case UiTemplateType.Password:
                    ContentTemplate = FindResource("PasswordDataTemplate") as DataTemplate;
                    break;
                case UiTemplateType.BooleanToggleButton:
                    ContentTemplate = FindResource("BooleanParameterDataTemplate") as DataTemplate;
                    break;
                case UiTemplateType.BitString:
                case UiTemplateType.Float:
                case UiTemplateType.String:
                case UiTemplateType.ByteString:
                case UiTemplateType.VariableString:
                case UiTemplateType.AuditTrail:
                case UiTemplateType.PackedAscii:
                case UiTemplateType.HexDecimal:
                case UiTemplateType.Euc:
                {
                    // For strings that have options, show a ComboBox
                    var stringParameterViewModel = viewModel as IStringParameterViewModel;
                    // Options only count when the parameter is editable, so a read-only string
                    // that has Options set still gets the plain template.
                    var selectTemplateWithOptions = (stringParameterViewModel.Options != null) && !stringParameterViewModel.IsReadOnly;

                    SelectStringOrNumericParameterDataTemplate(selectTemplateWithOptions);
                    break;
                }
                case UiTemplateType.ExtendedSoftRealFile:
                case UiTemplateType.Octets:
                    // There is no UI for showing variable file array
                    SelectStringOrNumericParameterDataTemplate(false);
                    break;
                case UiTemplateType.Integer:
                case UiTemplateType.Unsigned:
                case UiTemplateType.ScaledInteger:
                case UiTemplateType.ScaledUnsigned:
                case UiTemplateType.FloatingPoint:
                case UiTemplateType.Double:
                    // For numerics that have options, show a ComboBox
                    var numericParameterViewModel = viewModel as INumericParameterViewModel;
                    // If the view model is not an INumericParameterViewModel, no template is
                    // chosen here and ContentTemplate stays null.
                    if (numericParameterViewModel != null)
                    {
                        var selectTemplateWithOptions = (numericParameterViewModel.Options != null) && !numericParameterViewModel.IsReadOnly;

                        SelectStringOrNumericParameterDataTemplate(selectTemplateWithOptions);
                    }
                    break;
            }

            // Subscribed for every template type; the handler itself filters by property name and
            // by view model type.
            viewModel.PropertyChanged += ViewModelOnPropertyChanged;
        }

        /// <summary>
        /// Keeps the string or numeric template in step when Options or IsReadOnly change after
        /// construction, using the constructor's rule: options present and editable selects the
        /// options template.
        /// </summary>
        private void ViewModelOnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            if(!(propertyChangedEventArgs.PropertyName == nameof(IStringParameterViewModel.Options) ||
                 propertyChangedEventArgs.PropertyName == nameof(IStringParameterViewModel.IsReadOnly)))
            {
                return;
            }

            // Password strings and BooleanToggleButton numerics are excluded because the
            // constructor gave them their own templates, which this re-selection would otherwise
            // replace with a string or numeric template.
            if (sender is IStringParameterViewModel stringParameterViewModel && stringParameterViewModel.UiTemplateType != UiTemplateType.Password)
            {
                var selectTemplateWithOptions = (stringParameterViewModel.Options != null) && !stringParameterViewModel.IsReadOnly;
                SelectStringOrNumericParameterDataTemplate(selectTemplateWithOptions);
            }
            else if (sender is INumericParameterViewModel numericParameterViewModel && numericParameterViewModel.UiTemplateType != UiTemplateType.BooleanToggleButton)
            {
                var selectTemplateWithOptions = (numericParameterViewModel.Options != null) && !numericParameterViewModel.IsReadOnly;
                SelectStringOrNumericParameterDataTemplate(selectTemplateWithOptions);
            }
        }

        /// <summary>
        /// Chooses among four bit-enumeration layouts. Exactly one description with the label
        /// hidden gives a single-bit layout, which is the diagnostic one when Class carries
        /// TYPE_HISTORY_VISIBLE. Anything else gives the multi-bit layout, inside a group box when
        /// LayoutSettings asks for it; that includes null descriptions, since null == 1 is false,
        /// and three descriptions.
        /// </summary>
        private void SelectBitEnumeratedParameterdDataTemplate(IBitEnumerationViewModel viewModel)
        {
            DataTemplate selectedTemplate;

            if (viewModel.BitEnumDescriptions?.Count() == 1 &&
                !viewModel.IsLabelVisible)
            {
                if (viewModel.Class.HasValue &&
                    EnumExtensions.HasFlag(viewModel.Class.Value, ParameterClassT.TYPE_HISTORY_VISIBLE))
                {
                    // 1-bit diagnostic display
                    selectedTemplate =
                        FindResource("SingleBit_Diagnostic_BitEnumerationDataTemplate") as DataTemplate;
                }
                else
                {
                    // 1-bit non-diagnostic display
                    selectedTemplate =
                        FindResource("SingleBit_BitEnumerationDataTemplate") as DataTemplate;
                }
            }
            else
            {
                selectedTemplate =
                    viewModel.LayoutSettings.DisplayBitEnumerationAsGroupBox
                        ? FindResource("MultiBit_BitEnumerationDataTemplateInGroup") as DataTemplate
                        : FindResource("MultiBit_BitEnumerationDataTemplate") as DataTemplate;
            }

            // Assigns only when the chosen template differs, so a re-selection that lands on the
            // same template leaves the current one in place.
            if (ContentTemplate == null || ContentTemplate != selectedTemplate)
            {
                ContentTemplate = selectedTemplate;
            }
        }

        /// <summary>
        /// Shared by the constructor and ViewModelOnPropertyChanged; true picks the options
        /// (ComboBox) template and false the plain one.
        /// </summary>
        private void SelectStringOrNumericParameterDataTemplate(bool selectTemplateWithOptions)
        {
            DataTemplate selectedTemplate = selectTemplateWithOptions
                ? FindResource("StringOrNumericParameterWithOptionsDataTemplate") as DataTemplate
                : FindResource("StringOrNumericParameterDataTemplate") as DataTemplate;

            if (ContentTemplate == null || ContentTemplate != selectedTemplate)
            {
                ContentTemplate = selectedTemplate;
            }
        }

        /// <summary>
        /// Turns a bit checkbox toggle into a write of the whole bit-enumeration value; it acts
        /// only when the checkbox Tag holds the IBitEnumerationItemViewModel of the toggled bit.
        /// </summary>
        private void CheckBox_StateChanged(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) checkbox state is ignored.
            if (sender is CheckBox checkBox && checkBox.IsChecked != null)
            {
                if (!IsInitialized)
                {
                    // After modifying from RAS, set the control state of CheckBoxBitDataTemplate
                    return;
                }

                if (DataContext is IBitEnumerationViewModel parameterViewModel)
                {
                    // No modification is started while the view model reports
                    // IsUpdatingServerValue, so a checkbox change caused by an incoming value is
                    // not written back.
                    if (parameterViewModel.IsUpdatingServerValue)
                    {
                        return;
                    }

                    if (checkBox.Tag is IBitEnumerationItemViewModel selectedEnumItem)
                    {
                        // Only CanModifyNotLoaded and PolledButNotModified start a modification;
                        // in any other state the toggle writes nothing, though ControlModify below
                        // still runs.
                        switch (parameterViewModel.ModificationState)
                        {
                            case ModificationState.CanModifyNotLoaded:
                            case ModificationState.PolledButNotModified:
                                parameterViewModel.PrepareModification(exception =>
                                {
                                    // The callback writes only if the view model has moved to
                                    // Modifying; otherwise nothing is written.
                                    if (parameterViewModel.ModificationState == ModificationState.Modifying)
                                    {
                                        var selectedBitEnumItemValue = selectedEnumItem.Value;
                                        // Sets or clears one bit in the current value. With
                                        // CurrentValue 5 (binary 101), checking item value 2 gives
                                        // 5 | 2 = 7, and unchecking item value 4 gives 5 & ~4 = 1.
                                        // With no current value, checking gives the item value
                                        // alone and unchecking gives 0.
                                        var newBitValue = parameterViewModel.CurrentValue == null
                                            ? checkBox.IsChecked.Value ? selectedBitEnumItemValue : 0
                                            : (checkBox.IsChecked.Value
                                                ? parameterViewModel.CurrentValue.Value | selectedBitEnumItemValue
                                                : parameterViewModel.CurrentValue.Value &
                                                  ~selectedBitEnumItemValue);

                                        parameterViewModel.CompleteModification(newBitValue, null);
                                    }
                                });
                                break;
                        }

                        // Called for each handled toggle, whatever the modification state.
                        parameterViewModel.ControlModify();
                    }
                }
            }
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CommitSelectedValue(sender as ComboBox, DataContext as IParameterViewModelBase);
        }

        /// <summary>
        /// Writes the enumeration item or option value the user picked in a ComboBox of a parameter (here and in GridView's cells).
        /// </summary>
        internal static void CommitSelectedValue(ComboBox comboBox, IParameterViewModelBase parameterViewModel)
        {
            // ignore the selection the binding makes while the view is being built
            if (comboBox == null || !comboBox.IsLoaded || comboBox.SelectedValue == null)
            {
                return;
            }

            // Only Idle and ModificationFailed start a modification; in any other state the
            // selection is not written.
            if (parameterViewModel != null && !parameterViewModel.IsUpdatingServerValue)
            {
                // the enumeration item or option value the user picked
                var newValue = comboBox.SelectedValue;
                switch (parameterViewModel.ModificationState)
                {
                    case ModificationState.Idle:
                    case ModificationState.ModificationFailed:
                        // newValue is captured before PrepareModification, so the callback writes
                        // the value picked at this moment even if the selection changes before the
                        // callback runs; it writes only once the state is ModificationPrepared.
                        parameterViewModel.PrepareModification(exception =>
                        {
                            if (parameterViewModel.ModificationState == ModificationState.ModificationPrepared)
                            {
                                parameterViewModel.CompleteModification(newValue, null);
                            }
                        });
                        break;
                }
            }
        }

        /// <summary>
        /// Create class-specific subclass of <see cref="ParameterViewAutomationPeer"/>.
        /// </summary>
        /// <returns>Class-specific subclass of <see cref="ParameterViewAutomationPeer"/>.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new ParameterViewAutomationPeer(this);
        }

        /// <summary>
        /// Custom automation peer for Parameter view user control.  Provides descendant name property value
        /// for the parameter desription Textblock.
        /// </summary>
        private class ParameterViewAutomationPeer : FrameworkElementAutomationPeer
        {
            public ParameterViewAutomationPeer(ParameterView owner)
            : base(owner)
            {
            }

            /// <summary>
            /// Get all descendants of this class.
            /// </summary>
            /// <returns>List of automation peers of the children of this class.</returns>
            protected override List<AutomationPeer> GetChildrenCore()
            {
                // Keeps the base children and their order, putting a CustomTextBlockAutomationPeer
                // over the same TextBlock in place of each TextBlock peer. RemoveAt followed by
                // Insert at the same index keeps the count, so the loop index stays valid. A null
                // list is returned unchanged.
                List<AutomationPeer> childCollection = base.GetChildrenCore();

                if (childCollection != null)
                {
                    for (int i = 0; i < childCollection.Count; i++)
                    {
                        TextBlockAutomationPeer child = childCollection[i] as TextBlockAutomationPeer;

                        if (child != null)
                        {
                            // Replace child with app specific tabular tree node automation peer.
                            CustomTextBlockAutomationPeer customPeer = new CustomTextBlockAutomationPeer((TextBlock) child.Owner);

                            childCollection.RemoveAt(i);
                            childCollection.Insert(i, customPeer);
                        }
                    }
                }

                return childCollection;
            }
        }
    }
}
