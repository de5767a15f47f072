/*
 * Code-behind for a view that lists the bits of a bit-enumerated parameter as check boxes. When
 * the data context becomes a parameter view model with a self-provided template, it picks the item
 * template from whether the parameter class has the diagnostic flag, and picks again whenever
 * "Class" changes. A check box toggle asks the view model to prepare a modification. Once that
 * modification is valid, it sets or clears the item's bits in the current value and completes the
 * modification.
 */
namespace Fdi.Ui.View.ContentViews
{
    using System.Windows;
    using System.Windows.Controls;

    using Fdi.Ui.DataModel;
    using Fdi.Ui.ViewModel;

    internal partial class BitEnumerationView
    {
        public BitEnumerationView()
        {   
        		this.InitializeComponent();
           	this.DataContextChanged += (s, e) => this.OnDataContextChanged();
        }
		
        protected void OnDataContextChanged()
        {
            if (this.DataContext == null)
            {
                return;
        	}
            
            var parameterViewModel = this.DataContext as IParameterViewModelBase;
            // Only self-provided UI templates are handled here; any other template type leaves the
            // item template untouched and attaches no listener.
            if (parameterViewModel == null || parameterViewModel.UiTemplateType != UiTemplateType.SelfProvided)
            {
                return;
            }

            this.SelectBitEnumeratedParameterdDataTemplate(parameterViewModel);
            
            // The diagnostic flag lives in Class, so a later change of Class can require the other
            // template.
            parameterViewModel.PropertyChanged += (sender, args) =>
            {
                if(args.PropertyName == "Class")
                {
                    this.SelectBitEnumeratedParameterdDataTemplate(parameterViewModel);
                }
            };
		}

        private void SelectBitEnumeratedParameterdDataTemplate(IParameterViewModelBase viewModel)
        {
            DataTemplate dataTemplate;
            // A missing Class counts as non-diagnostic; only a set PC_DIAG flag selects the
            // diagnostic template.
            if (!viewModel.Class.HasValue || !viewModel.Class.Value.HasFlag(ParameterClassT.PC_DIAG))
            {
                dataTemplate = this.FindResource("BitEnumItemDataTemplate") as DataTemplate;
            }
            else
            {
                dataTemplate = this.FindResource("DiagnosticBitEnumItemDataTemplate") as DataTemplate;
            }

            if (this.ItemsControl.ItemTemplate == null || this.ItemsControl.ItemTemplate != dataTemplate)
            {
                this.ItemsControl.ItemTemplate = dataTemplate;
            }
        }

        private void CheckBox_StateChanged(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;
            // An indeterminate (null) check state is ignored, since it gives no set-or-clear
            // direction for the bit.
            if (checkBox == null || !checkBox.IsChecked.HasValue)
            {
                return;
            }

            // State changes raised before the view has finished initializing are not treated as
            // edits.
            if (!this.IsInitialized)
            {
                return;
            }

            var parameterViewModel = this.DataContext as IBitEnumerationViewModel;
            // Toggles that occur while the view model is writing a server value are not sent back
            // as new modifications.
            if (parameterViewModel == null || parameterViewModel.IsUpdatingServerValue)
            {
                return;
            }

            var selectedEnumItem = checkBox.Tag as IBitEnumerationItemViewModel;
            if (selectedEnumItem == null)
            {
                return;
            }

            // Only Unmodified or Failed starts a new edit; in Valid, Invalid or any other state
            // the toggle is dropped without a modification.
            switch (parameterViewModel.ModificationState)
            {
                case ModificationState.Unmodified:
                case ModificationState.Failed:
                    // The callback checks the state again and computes the value only if
                    // preparation left it Valid; the exception argument is not inspected.
                    parameterViewModel.PrepareModification(exception =>
                    {
                        if (parameterViewModel.ModificationState == ModificationState.Valid)
                        {
                            var mask = selectedEnumItem.Value;
                            // Example: current 0b0101, mask 0b0010, checked gives 0b0111; mask
                            // 0b0100, unchecked gives 0b0001; with no current value the result is
                            // just the mask or zero.
                            var value = parameterViewModel.CurrentValue.HasValue
                                            ? checkBox.IsChecked.Value
                                                  ? parameterViewModel.CurrentValue.Value | mask
                                                  : parameterViewModel.CurrentValue.Value & ~mask
                                            : checkBox.IsChecked.Value ? mask : (ulong)0;
                            parameterViewModel.CompleteModification(value, null);
                        }
                    });
                    break;
                    
                case ModificationState.Valid:
                case ModificationState.Invalid:
                default:
                    return;
            }
        }
    }
}
