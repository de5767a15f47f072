/*
 * Device window showing WPF content as a dialog, with a continuation afterwards.
 */
using System;
using System.Windows;

namespace Fdi.Ui
{
    public interface IPendingActionDialog : IDeviceWindowBase
    {
        void ShowDialog(FrameworkElement content, Action continuation);
    }
}
