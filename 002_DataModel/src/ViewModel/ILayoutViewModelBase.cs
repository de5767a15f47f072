/*
 * Base of layout view models: a parent link, layout item validation, rendering option and default
 * style for child menus, the layout context and visibility.
 */
using System;
using System.Windows;
using Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel
{
    public interface ILayoutViewModelBase : IViewModelBase
    {
        ILayoutViewModelBase Parent { get; }

        bool IsLayoutItemValid(object layoutItem);

        RenderingOption GetChildMenuRenderingOption(MenuStyleT parent, System.Nullable<MenuStyleT> child);

        UidLayoutContext LayoutContext { get; }

        Visibility Visibility { get; }

        MenuStyleT GetDefaultChildMenuStyle(MenuStyleT menu, bool childHasDataItems);
    }
}
