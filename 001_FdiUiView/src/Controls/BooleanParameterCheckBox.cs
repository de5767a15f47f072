/*
 * Turns a user's check, uncheck or indeterminate click into a parameter edit. Each state change
 * calls Process before the base handler, which asks the bound boolean view model to start a
 * modification. Once the view model reports it is waiting for a server response, the edit is
 * completed with the box's current IsChecked.
 */
using System.Windows;
using System.Windows.Controls;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View.Controls
{
    class BooleanParameterCheckBox : CheckBox
    {
        /// <summary>
        /// Binds to the style keyed by CheckBox, which implicit-style lookup by the derived type
        /// would not find.
        /// </summary>
        public BooleanParameterCheckBox() { this.SetResourceReference(StyleProperty, typeof(CheckBox)); }
        protected override void OnChecked(RoutedEventArgs e) { Process(e); base.OnChecked(e); }

        protected override void OnUnchecked(RoutedEventArgs e) { Process(e); base.OnUnchecked(e); }

        protected override void OnIndeterminate(RoutedEventArgs e) { Process(e); base.OnIndeterminate(e); }

        private void Process(RoutedEventArgs e)
        {
            IBooleanParameterViewModel parameterViewModel = DataContext as IBooleanParameterViewModel;
            if (IsInitialized && parameterViewModel != null && !parameterViewModel.IsUpdatingServerValue)
            {
                switch (parameterViewModel.ModificationState)
                {
                case ModificationState.Idle:
                case ModificationState.WaitingForServerAcknowledgmentAndErrored:
                        // Marking the event handled before the base call raises it keeps ordinary
                        // Checked and Unchecked handlers from running for this click.
                        e.Handled = true;
                        parameterViewModel.PrepareModification((ex) =>
                        {
                            if(parameterViewModel.ModificationState== ModificationState.WaitingForServerResponse)
                                parameterViewModel.CompleteModification(IsChecked);
                        });
                        break;
                }
            }
        }
    }
}
