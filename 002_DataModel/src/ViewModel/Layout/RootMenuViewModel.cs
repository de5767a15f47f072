using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;


namespace Fdi.Ui.ViewModel.Layout
{
	/// <summary>
	/// A view model class representing a UID menu.
	/// </summary>
	/// <threadsafety>
	/// All methods expect for <see cref="Dispose"/> must be called on the <see cref="ViewModelBase.OwnerThread"/>.
	/// </threadsafety>
	internal sealed class RootMenuViewModel : MenuLayoutViewModelBase,IRootMenuViewModel
	{
		/// <summary>
		/// Nested menus are created by the factory in CreateChildViewModelAndView and receive this
		/// edit context and window factory.
		/// </summary>
		private IEditContext _editContext;
		private IDeviceWindowFactory _deviceWindowFactory;
		private readonly IUidRendererState _rendererState;
		private ObservableCollection<IMenuItemViewModel> _childMenuViewModels;
		private ReadOnlyObservableCollection<IMenuItemViewModel> _childMenuViewModelsReadonly;
		private MenuItemKind _menuItemKind;
		private DisplayOptions _displayOptions;

		/// <summary>
		/// Creates a new root menu view model instance.
		/// </summary>
		/// <param name="deviceContext">The device context instance for this root menu view model.</param>
		/// <param name="layout">The first UID layout included in the view model, either a menu of references UID layout.</param>
		/// <param name="layoutContext">The UID layout context </param>
		/// <param name="rendererState">The UID renderer state instance to be used by this view model.</param>
		/// <param name="layoutSubscriptionHandle">
		/// The handle of the subscription used to get layout updates,
		/// or zero if there are no further updates available for this root menu view model.
		/// </param>
		/// <param name="review">true if the menu is to be displayed in the "Overview" mode, false if it is to be displayed in the root menu mode.</param>
		/// <threadsafety static="true" instance="false" />
		internal RootMenuViewModel(IUidRendererState rendererState, IEditContext editContext, IDeviceWindowFactory deviceWindowFactory, DeviceContext deviceContext, UidLayoutContext layoutContext, MenuT layout, bool review, uint layoutSubscriptionHandle)
			: base(rendererState, deviceContext, null, layoutContext, layout, review, layoutSubscriptionHandle, true)
		{
			_rendererState = rendererState;
			_childMenuViewModelsReadonly = null;
			_childMenuViewModels = null;
			_editContext = editContext;
			_deviceWindowFactory = deviceWindowFactory;

			_menuItemKind = MenuItemKind.Menu;
			// Both constructors set up these commands the same way, so a root menu and a nested
			// menu behave the same when selected.
			ItemSelectedCommand = new DelegateCommand(delegate (object parameter) { ItemSelected(); }); ;
			OpenInNewWindowCommand = new DelegateCommand(delegate (object parameter) { OpenInNewWindow(); });
		}

		/// <summary>
		/// Creates a new root menu view model instance.
		/// </summary>
		internal RootMenuViewModel(IEditContext editContext, IDeviceWindowFactory deviceWindowFactory, IUidRendererState rendererState, DeviceContext deviceContext, MenuLayoutViewModelBase parentViewModel, UidLayoutContext layoutContext, MenuReferenceT menuReference)
			: base(rendererState, deviceContext, parentViewModel, layoutContext, menuReference, true)
		{
			_rendererState = rendererState;
			_editContext = editContext;
			_childMenuViewModelsReadonly = null;
			_childMenuViewModels = null;
			_deviceWindowFactory = deviceWindowFactory;

			_menuItemKind = MenuItemKind.Menu;
			ItemSelectedCommand = new DelegateCommand(delegate (object parameter) { ItemSelected(); }); ;
			OpenInNewWindowCommand = new DelegateCommand(delegate (object parameter) { OpenInNewWindow(); });
		}

		/// <summary>
		/// Disposes up all owned COM-APIs and subscriptions. All methods expect for this must be called from
		/// the user interface thread.
		/// </summary>
		/// <param name="disposing">true if called from <see cref="IDisposable.Dispose"/> not from a finalizer.</param>
		/// <threadsafety static="true" instance="false" />
		protected override void Dispose(bool disposing)
		{
			// Child view models are released before base.Dispose. The child collection is null if
			// no child was ever created.
			if (_childMenuViewModels != null)
			{
				foreach (IMenuItemViewModel childViewModel in _childMenuViewModels)
				{
					DisposeObject(childViewModel);
				}
			}
			base.Dispose(disposing);
		}

		internal override void Update(object updatedLayout)
		{
			// Only a menu layout can change how this menu is shown. Any other layout goes straight
			// to base.Update.
			MenuT updatedMenu = updatedLayout as MenuT;
			if (updatedMenu != null)
			{
				UpdateMenu(updatedMenu);
			}

			base.Update(updatedLayout);
		}

		private void UpdateMenu(MenuT menu)
		{
			// The root menu has no parent, so its kind stays Menu as set in the constructor. Only
			// nested menus resolve their kind from the style.
			if (Parent == null)
			{
				return;
			}

			// The Style value counts only when StyleSpecified is set. Otherwise the rendering
			// option is resolved from a null style.
			MenuStyleT? menuStyle = menu.StyleSpecified ? new MenuStyleT?(menu.Style) : null;
			RenderingOption renderingOption = GetChildMenuRenderingOption(MenuStyleT.Menu, menuStyle);
			switch(renderingOption)
			{
				case RenderingOption.None:
					MenuItemKind = GetMenuItemKind(menuStyle.Value);
					break;

				case RenderingOption.Default:
					// For the default option, the style depends on whether any item in the list is
					// a parameter.
					bool containsParameters = menu.ItemList != null && menu.ItemList.Any(delegate (object item) { return item is ParameterT; });
					MenuStyleT defaultMenuStyle = GetDefaultChildMenuStyle(MenuStyleT.Menu, containsParameters);
					MenuItemKind = GetMenuItemKind(defaultMenuStyle);
					break;

				case RenderingOption.LinkToDisplayOnModalWindow:
					MenuItemKind = MenuItemKind.Dialog;
					break;

				case RenderingOption.LinkToDisplayOnModelessWindow:
				case RenderingOption.DefaultWhenParentInWindowElseLinkToDisplayOnModelessWindow:
					// Inside a modal layout context, a modeless link also opens as a dialog.
					MenuItemKind = LayoutContext.IsModal ? MenuItemKind.Dialog : MenuItemKind.Window;
					break;
			}

			// Once a kind is resolved, the current child view models are disposed and both
			// collections are dropped. A later CreateChildViewModelAndView starts a new
			// collection.
			if (MenuItemKind != MenuItemKind.None)
			{
				if (_childMenuViewModels == null)
				{
					return;
				}

				foreach (IMenuItemViewModel child in _childMenuViewModels)
				{
					DisposeObject(child);
				}

				_childMenuViewModels = null;
				Children = null;
			}
		}

		/// <threadsafety static="true" instance="false" />
		private static MenuItemKind GetMenuItemKind(MenuStyleT menuStyle)
		{
			switch(menuStyle)
			{
				case MenuStyleT.Menu:
					return MenuItemKind.Menu;

				case MenuStyleT.Window:
					return MenuItemKind.Window;

				case MenuStyleT.Dialog:
				case MenuStyleT.ItemArray:
				case MenuStyleT.EditDisplay:
					return MenuItemKind.Dialog;

				// Any style not listed here is also shown as a dialog.
				default:
					return MenuItemKind.Dialog;
			}
		}

		/// <summary>
		/// Gets or sets general display options shared between the device menus. A DD may provide up to two
		/// display options: <see cref="Ui.ViewModel.DisplayOptions.Worst"/> and
		/// <see cref="Ui.ViewModel.DisplayOptions.DisableUi"/>.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public DisplayOptions DisplayOptions
		{
			get
			{
				return _displayOptions;
			}
			set
			{
				// Only the setter is checked against the owner thread. The getter is not.
				OwnerThread.VerifyAccess();
				_displayOptions = value;
				OnPropertyChanged("DisplayOptions");
			}
		}

		/// <summary>
		/// Gets the menu item kind describing how the menu or the list of the contents is displayed.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public MenuItemKind MenuItemKind
		{
			get
			{
				return _menuItemKind;
			}
			private set
			{
				// PropertyChanged is raised only when the value actually changes.
				if (_menuItemKind == value)
				{
					return;
				}

				_menuItemKind = value;
				OnPropertyChanged("MenuItemKind");
			}
		}

		/// <summary>
		/// Gets an readonly collection containing all the sub-menus, parameters, panels, calendars, 
		/// buttons or strings to be displayed in this menu.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public ReadOnlyObservableCollection<IMenuItemViewModel> Children
		{
			get { return _childMenuViewModelsReadonly; }
			private set
			{
				if (_childMenuViewModelsReadonly == value)
				{
					return;
				}

				_childMenuViewModelsReadonly = value;
				OnPropertyChanged("Children");
			}
		}

		/// <summary>
		/// Gets a command that is executed when this menu item should be selected.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public ICommand ItemSelectedCommand { get; }

		/// <summary>
		/// Gets a command that is executed when this menu item should be opened in a separate modeless window.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public ICommand OpenInNewWindowCommand { get; }

		/// <summary>
		/// Creates a new child item view model for a newly found layout item and its view for this root menu.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public void CreateChildViewModelAndView(object newLayoutItem, out IMenuItemViewModel viewModel, out UIElement view)
		{
			// Returns null for an item this menu does not show. In that case no view is created
			// and nothing is added.
			viewModel = CreateMenuItemViewModelForLayoutItem(newLayoutItem,
				menuReference => new RootMenuViewModel(_editContext, _deviceWindowFactory, _rendererState, DeviceContext, this, LayoutContext, menuReference));
			if (viewModel == null)
			{
				view = null;
				return;
			}

			// The collection is created on first use, and again after UpdateMenu has dropped it.
			if (_childMenuViewModels == null)
			{
				_childMenuViewModels = new ObservableCollection<IMenuItemViewModel>();
			}

			_childMenuViewModels.Add(viewModel);
			view = _rendererState.ViewFactory.CreateRootMenuItemView(viewModel);
		}


		/// <summary>
		/// Releases the item view model and its owned objects, if any, created for each layout item used
		/// to update this root menu view model instance.
		/// </summary>
		public void RemoveChildViewModel(IMenuItemViewModel viewModel)
		{
			// Only a view model held by this menu is disposed.
			if (_childMenuViewModels.Remove(viewModel))
			{
				DisposeObject(viewModel);
			}
		}

		void IMenuItemViewModel.InitializeUsage(Action<bool> continuation)
		{
			InitializeUsage(continuation);
		}

		void IMenuItemViewModel.UninitializeUsage(Action continuation)
		{
			UninitializeUsage(continuation);
		}

		/// <summary>
		/// Performs an action associated to this menu item view model. This is invoked after
		/// the view has handled the event triggered by the user, and the actual type of this view model
		/// determines the action to be taken.
		/// </summary>
		public void ItemSelected()
		{
			// An item tagged "FirstItem" opens its menu reference for the Window, None and Dialog
			// kinds. This takes precedence over the switch below.
			if (_menuItemKind == MenuItemKind.Window || _menuItemKind == MenuItemKind.None || _menuItemKind == MenuItemKind.Dialog)
			{
				if (Tag != null && Tag.ToString() == "FirstItem")
				{
					this._rendererState.DisplayWindow(MenuReference, this);
					return;
				}
			}

			switch (_menuItemKind)
			{
				case MenuItemKind.Menu:
					this._rendererState.DisplayWindow(null, this);
					return;

				case MenuItemKind.Window:
				case MenuItemKind.Dialog:
					// A Window or Dialog item without a menu reference does nothing when selected.
					if (MenuReference != null)
					{
						this._rendererState.DisplayWindow(MenuReference, this);
					}
					return;
			}
		}

		private void OpenInNewWindow()
		{
			// Without a menu reference there is nothing to open in a new window.
			if (MenuReference == null)
			{
				return;
			}

			_rendererState.OpenDetailsWindow(DeviceContext, this, MenuReference, false);
		}
	}
}
