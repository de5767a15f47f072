/*
 * Shows a message box as a WPF window bound to a MessageBoxViewModel, built only through
 * CreateMessageBox. ShowDialog blocks modally, passes the view model's result to the continuation,
 * then runs the onClosed callback and clears it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Fdi.Ui.DefaultDeviceWindowFactory
{
  /// <summary>
  /// Interaction logic for MessageBoxView.xaml
  /// </summary>
  public partial class MessageBoxView : Window, IMessageBox
  {
    private readonly MessageBoxViewModel _viewModel;
    private readonly IntPtr _handle;
    private Action<IMessageBox> _onClosed;

    public static IMessageBox CreateMessageBox(string title, string message, MessageBoxImage icon, MessageBoxButton button, MessageBoxResult defaultResult, CultureInfo currentCulture, Action<IMessageBox> onClosed)
    {
      return new MessageBoxView(new MessageBoxViewModel(title, message, icon, button, defaultResult, currentCulture), onClosed);
    }
    IntPtr IMessageBox.Handle
    {
      get { return _handle; }
    }
    void IMessageBox.ShowDialog(Action<MessageBoxResult> continuation)
    {
      if (continuation == null)
        continuation = result => { };
      ShowDialog();
      continuation(_viewModel.Result);
      // onClosed is cleared before it is invoked, so this instance no longer holds the callback
      // after the dialog closes.
      var action = _onClosed;
      _onClosed = null;
      action(this);
    }
    private void MessageBoxButtonClick(object sender, RoutedEventArgs e)
    {
      var button = (sender as Button).DataContext as MessageBoxViewModel.MessageBoxButton;
      // The command writes the button's result into the view model before the window closes, so
      // ShowDialog reads the clicked answer afterwards.
      button.Command.Execute(button.AssociatedResult);
      Close();
    }
    private MessageBoxView(MessageBoxViewModel viewModel, Action<IMessageBox> onClosed)
    {
      DataContext = viewModel;
      _viewModel = viewModel;
      _onClosed = onClosed;

      InitializeComponent();
      // EnsureHandle creates the native window before it is shown, so Handle is valid right after
      // construction.
      _handle = new WindowInteropHelper(this).EnsureHandle();
    }
  }
}
