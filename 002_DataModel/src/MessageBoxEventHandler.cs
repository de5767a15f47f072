/*
 * Delegate carrying a message box's text, icon, buttons, result and a visibility flag.
 */
using System;
using System.Windows;


namespace Fdi.Ui
{
    public delegate void MessageBoxEventHandler(String messageBoxText, MessageBoxImage icon, MessageBoxButton buttons, MessageBoxResult result, bool visibility);
}
