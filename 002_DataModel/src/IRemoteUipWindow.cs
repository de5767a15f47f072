/*
 * Window of a UIP: its UIP info, modality and native handle.
 */
using System;
using System.Windows;

namespace Fdi.Ui
{
    public interface IRemoteUipWindow
    {
        IUipInfo UipInfo { get; }

        bool IsModal { get; }

        IntPtr WindowHandle { get; }
    }
}
