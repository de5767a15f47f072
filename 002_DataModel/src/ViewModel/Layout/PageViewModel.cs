/*
 * Adds selection state to a menu layout page and initializes the page's menu lazily the first time
 * the page is selected while uninitialized.
 */
using System.Diagnostics.CodeAnalysis;
using Fdi.Ui.Presentation;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.Layout
{
	internal class PageViewModel : MenuLayoutViewModel, IPageViewModel
	{
		bool _isSelected;

		internal PageViewModel(IUidRendererState rendererState, DeviceContext deviceContext, UidLayoutContext layoutContext, MenuLayoutViewModelBase parentViewModel, DM::MenuReferenceT menuReference)
			: base(rendererState, deviceContext, layoutContext, parentViewModel, menuReference)
		{ }

		/// <summary>
		/// Raises "IsSelected" on every assignment, even when the value is unchanged.
		/// </summary>
		public bool IsSelected
		{
			get { return _isSelected; }
			private set
			{
				_isSelected = value;
				OnPropertyChanged("IsSelected");
			}
		}

		public void PageSelected()
		{
			IsSelected = true;
			// The initialization result is discarded; a failed attempt leaves the menu
			// uninitialized, so selecting the page again retries.
			if (InitializationState == InitializationState.Uninitialized)
				InitializeMenu((succeded) => { });
		}

		public void PageUnselected()
		{
			IsSelected = false;
		}
	}
}
