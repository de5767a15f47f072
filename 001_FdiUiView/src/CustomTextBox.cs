/*
 * Turns user edits in a borderless, left-aligned text box into a two-step change on its waveform
 * view model. Typing starts the change with the coordinate taken from the Text binding path.
 * Losing focus parses the text and then completes or fails the change, reusing the coordinate kept
 * in a field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Fdi.Ui.ViewModel;

namespace Fdi.Ui.View
{
    class CustomTextBox : TextBox
    {
        private Coordinate? _coordinate;

        public CustomTextBox()
        {
            this.SetResourceReference(StyleProperty, typeof(TextBox));
            this.TextAlignment = TextAlignment.Left;
            this.BorderThickness = new Thickness(0);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // Skips text set while the control is still loading, such as the first binding value.
            if (!this.IsLoaded || !this.IsInitialized)
                return;

            var editSupport = this.DataContext as IWaveformEditSupport;

            // Skips updates pushed from the server so they don't start an edit.
            if (editSupport == null || editSupport.IsUpdatingServerValue)
                return;

            if (editSupport.ModificationState != ModificationState.Entering
                && editSupport.ModificationState != ModificationState.InvalidValue)
                return;

            var path = BindingOperations.GetBinding(this, TextBox.TextProperty).Path.Path;

            // For example, path "YDisplayValue" gives Y, and any other path gives Neither.
            _coordinate = path == "XDisplayValue" ? Coordinate.X
                        : path == "YDisplayValue" ? Coordinate.Y
                        : Coordinate.Neither;

            editSupport.PrepareModification(_coordinate.Value, ex => { });
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            var editSupport = this.DataContext as IWaveformEditSupport;

            // Commits only after typing has moved the state to ValueChanged.
            if (editSupport == null || editSupport.ModificationState != ModificationState.ValueChanged)
                return;

            var val = editSupport.ParseValue(this.Text);

            if (val == null)
                editSupport.FailModification();
            else
                editSupport.CompleteModification(_coordinate.Value, val.Value, ex => { });
        }
    }
}
