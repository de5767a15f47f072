/*
 * Hosts one root TableItemView, built from the table view model, as the only item of Control, and
 * binds this view's Visibility to the model's Visibility. Disposal is forwarded once to that root
 * item. Checkbox toggles inside combo box items set or clear one bit of a bit-enumeration
 * parameter through a prepare-then-complete modification sequence. Combo box selection changes are
 * handed to ParameterView.CommitSelectedValue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.LayoutViews.Table
{
    internal partial class TableView : IDisposable
    {
        readonly TableItemView _rootItem;
        bool _disposed;

        public TableView(ITableViewModel viewModel)
        {
            InitializeComponent();

            // With a null model the view has no DataContext, root item or binding, so RootItem
            // returns null.
            if (viewModel == null) {
                return;
            }

            DataContext = viewModel;
            _rootItem = new TableItemView(viewModel);

            Control.Items.Add(_rootItem);
            SetBinding(VisibilityProperty, "Visibility");
        }

        #region Implementation of IDisposable

        public void Dispose()
        {
            // Repeated Dispose calls do nothing after the first.
            if (_disposed) {
                return;
            }
            _disposed = true;

            _rootItem?.Dispose();
        }

        #endregion

        public TableItemView RootItem { get { return _rootItem; } }

        #region Private methods

        void CheckBox_StateChanged(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;
            if (checkBox == null || checkBox.IsChecked == null) {
                return;
            }

            // Toggles raised before the view finishes initializing are ignored.
            if (!IsInitialized) {
                return;
            }

            // Walks up the visual tree to the enclosing ComboBoxItem; checkboxes outside a combo
            // box item stop here.
            DependencyObject visual = VisualTreeHelper.GetParent(checkBox);
            while (visual != null) {
                if (visual is ComboBoxItem) {
                    break;
                }
                visual = VisualTreeHelper.GetParent(visual);
            }

            if (visual == null) {
                return;
            }

            ComboBox comboBoxCtrl = ItemsControl.ItemsControlFromItemContainer(visual as ComboBoxItem) as ComboBox;
            IBitEnumerationViewModel parameterViewModel = comboBoxCtrl?.DataContext as IBitEnumerationViewModel;

            // Toggles arriving while IsUpdatingServerValue is set are not written back.
            if (parameterViewModel == null || parameterViewModel.IsUpdatingServerValue) {
                return;
            }

            IBitEnumerationItemViewModel selectedEnumItem = checkBox.Tag as IBitEnumerationItemViewModel;
            if (selectedEnumItem == null) {
                return;
            }

            // Only Unmodified or FailedServerSideError starts a modification; any other state
            // drops the toggle.
            switch (parameterViewModel.ModificationState) {
                case ModificationState.Unmodified:
                case ModificationState.FailedServerSideError:
                    parameterViewModel.PrepareModification(
                        exception => {
                            // The new value is computed inside the callback, against the current
                            // value at that moment.
                            if (parameterViewModel.ModificationState == ModificationState.WritingToBeApplied) {
                                ulong itemValue = selectedEnumItem.Value;
                                ulong modifiedValue;
                                // Example: current 0b0101 with item 0b0010 checked gives 0b0111;
                                // item 0b0100 unchecked gives 0b0001. With no current value,
                                // checked gives the item value and unchecked gives 0.
                                if (parameterViewModel.CurrentValue == null) {
                                    modifiedValue = checkBox.IsChecked.Value ? itemValue : 0;
                                } else {
                                    modifiedValue = checkBox.IsChecked.Value
                                        ? parameterViewModel.CurrentValue.Value | itemValue
                                        : parameterViewModel.CurrentValue.Value & ~itemValue;
                                }
                                parameterViewModel.CompleteModification(modifiedValue, null);
                            }
                        });
                    break;
            }
        }

        void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox comboBox = sender as ComboBox;
            ContentViews.ParameterView.CommitSelectedValue(comboBox, comboBox?.DataContext as IParameterViewModelBase);
        }

        #endregion

    }
}
