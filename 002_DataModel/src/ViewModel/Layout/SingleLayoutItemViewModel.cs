using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.ViewModel;
using System;
using System.Windows;
using System.Windows.Input;
using uFDI.Infrastructure.Frame;
using Fdi.Ui.Common;


namespace Fdi.Ui.ViewModel.Layout
{
	internal class SingleLayoutItemViewModel : ViewModelBase, IMenuItemViewModel
	{
		private readonly IUidRendererState _rendererState;
		private readonly MenuLayoutViewModelBase _parentMenuLayoutViewModel;
		private DisplayOptions _displayOptions;
		private bool _isVisible = true;

		internal SingleLayoutItemViewModel(IUidRendererState rendererState, MenuLayoutViewModelBase parentMenuLayoutViewModel, object layoutItem, bool isModal = true)
			: base(rendererState)
		{
			_rendererState = rendererState;
			_parentMenuLayoutViewModel = parentMenuLayoutViewModel;
			// The command parameter is ignored. The command and ItemSelected both open the same
			// window.
			ItemSelectedCommand = new DelegateCommand(delegate (object parameter) { ShowDialog(); });
			LayoutItem = layoutItem;
			IsModal = isModal;
			// The initial item goes through the same path as later updates, so the label and
			// visibility rules apply from the start.
			UpdateLayoutItem(layoutItem);
		}
		internal static bool IsLayoutItemValid(object layoutItem)
		{
			MenuT menu = layoutItem as MenuT;
			if (menu != null)
			{
				// A menu counts as a single layout item only when its style is explicitly Table.
				// An unspecified style is rejected.
				return menu.StyleSpecified && menu.Style == MenuStyleT.Table;
			}

			MenuReferenceT menuReference = layoutItem as MenuReferenceT;
			if (menuReference != null)
			{
				return menuReference.StyleSpecified && menuReference.Style == MenuStyleT.Table;
			}

			return layoutItem is ChartT || layoutItem is GraphT || layoutItem is GridT || layoutItem is ImageT || layoutItem is ParameterT || layoutItem is string;
		}

		internal override void Update(object updatedLayout)
		{
			// Rejects null, items that fail IsLayoutItemValid, and any change of concrete type.
			// The error is logged and the current item is kept unchanged.
			if (updatedLayout == null || !IsLayoutItemValid(updatedLayout) || LayoutItem.GetType() != updatedLayout.GetType())
			{
				Trace(TraceEventTypes.Error, "Invalid layout update received. Expected ype:{0}, Actual type {1}", LayoutItem.GetType(), updatedLayout?.GetType());
				return;
			}

			UpdateLayoutItem(updatedLayout);
		}

		private void UpdateLayoutItem(object updatedLayout)
		{
			LayoutItem = updatedLayout;
			string label = updatedLayout as string;
			// A plain string serves as both label and help text. It returns before base.Update, so
			// the base never receives a string item.
			if (label != null)
			{
				Label = label;
				Help = label;
				return;
			}
			else
			{
				UiElementT uiElement = updatedLayout as UiElementT;
				if (uiElement != null)
				{
					// An element without a specified visibility defaults to visible.
					IsVisible = !uiElement.VisibilitySpecified || uiElement.Visibility;
				}
			}

			base.Update(updatedLayout);
		}

		/// <summary>
		/// Gets the layout item presented by this menu item view model instance.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public object LayoutItem { get; private set; }

		public bool IsModal { get; }

		/// <summary>
		/// Gets menu item kind, which is always <see cref="ViewModel.MenuItemKind.Window"/> of
		/// <see cref="ViewModel.MenuItemKind.Dialog"/> in case of this view model type.
		/// </summary>
		/// <threadsafety static="true" instance="false" />

		MenuItemKind IMenuItemViewModel.MenuItemKind {
			get
			{
				// A non-modal item is reported as a window, and a modal one as a dialog.
				if (!IsModal)
				{
					return MenuItemKind.Window;
				}

				return MenuItemKind.Dialog;
			}
		}

		/// <summary>
		/// Gets whether this item can be accessed by the user (otherwise read-only).
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public bool IsEnabled
		{
			get { return !_displayOptions.HasFlag(ViewModel.DisplayOptions.DisableUi); }
		}

		/// <summary>
		/// Gets whether this view model provides a visible item.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public bool IsVisible
		{
			get { return _isVisible; }
			private set
			{
				_isVisible = value;
				// Visibility is derived from IsVisible, so both notifications must be raised.
				OnPropertyChanged("IsVisible");
				OnPropertyChanged("Visibility");
			}
		}

		/// <summary>
		/// Gets whether this view model provides a visible item.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public Visibility Visibility { get { return IsVisible ? Visibility.Visible : Visibility.Hidden; } }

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
				// Only the owner thread may change the options.
				OwnerThread.VerifyAccess();
				_displayOptions = value;
				OnPropertyChanged("DisplayOptions");
				// IsEnabled is derived from DisableUi, so it is notified together with
				// DisplayOptions.
				OnPropertyChanged("IsEnabled");
			}
		}

		/// <summary>
		/// Start continuous observation of the underlying device parameters and other objects.
		/// </summary>
		/// <param name="continuation">An action to be invoked upon completion of the subscription to continuous updates.
		/// The parameter of the function is true if the subscription has successfully worked, false otherwise.</param>
		/// <threadsafety static="true" instance="false" />
		public void InitializeUsage(Action<bool> continuation)
		{
		}

		/// <summary>
		/// Stops the continuous observation of the underlying device parameters and other objects.
		/// </summary>
		/// <param name="continuation">An action to be invoked upon completion of the subscription to continuous updates.</param>
		/// <threadsafety static="true" instance="false" />
		public void UninitializeUsage(Action continuation)
		{
		}

		/// <summary>
		/// Performs an action associated to this menu item view model. This is invoked after
		/// the view has handled the event triggered by the user, and the actual type of this view model
		/// determines the action to be taken.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		void IMenuItemViewModel.ItemSelected()
		{
			ShowDialog();
		}

		/// <summary>
		/// Gets a command that is executed when this menu item should be selected.
		/// </summary>
		/// <threadsafety static="true" instance="false" />
		public ICommand ItemSelectedCommand { get; }

		private void ShowDialog()
		{
			_rendererState.OpenSingleLayoutItemWindow(this, _parentMenuLayoutViewModel.DeviceContext, _parentMenuLayoutViewModel);
		}
	}
}
