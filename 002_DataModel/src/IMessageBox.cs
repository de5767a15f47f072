/*
 * Message box exposing its window handle and passing its MessageBoxResult to a continuation.
 */
using System;
using System.Windows;

namespace Fdi.Ui
{
    public interface IMessageBox
    {
        IntPtr Handle { get; }
        void ShowDialog(Action<MessageBoxResult> continuation);
    }
}
