/*
 * Menu item: its kind, a selection hook, and asynchronous usage setup and teardown with
 * continuations, setup reporting a bool.
 */
using System;

namespace Fdi.Ui.ViewModel
{
    public interface IMenuItemViewModel : IViewModelBase
    {
        MenuItemKind MenuItemKind { get; }

        void ItemSelected();

        void InitializeUsage(Action<bool> continuation);

        void UninitializeUsage(Action continuation);
    }
}
