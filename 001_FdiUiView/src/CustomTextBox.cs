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
            if (!this.IsLoaded || !this.IsInitialized)
                return;

            var eip = this.DataContext as IWaveformEditSupport;

            if (eip == null || eip.IsUpdatingServerValue)
                return;

            if (eip.ModificationState != ModificationState.Entering
                && eip.ModificationState != ModificationState.InvalidValue)
                return;

            var path = BindingOperations.GetBinding(this, TextBox.TextProperty).Path.Path;

            _coordinate = path == "XDisplayValue" ? Coordinate.X
                        : path == "YDisplayValue" ? Coordinate.Y
                        : Coordinate.Neither;

            eip.PrepareModification(_coordinate.Value, ex => { });
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);

            var eip = this.DataContext as IWaveformEditSupport;

            if (eip == null || eip.ModificationState != ModificationState.ValueChanged)
                return;

            var val = eip.ParseValue(this.Text);

            if (val == null)
                eip.FailModification();
            else
                eip.CompleteModification(_coordinate.Value, val.Value, ex => { });
        }
    }
}
