/*
 * Provides the shared base for layout view models arranged in a parent/child tree. Each instance
 * owns a change-state aggregator and a review-attribute aggregator, each chained to the parent's,
 * so child items registered here roll their change state up through every ancestor. Aggregator
 * notifications are re-raised as this view model's own "ChangeState" and "AggregatedReview"
 * properties. Rendering-option lookups pick between two settings tables depending on whether the
 * layout context is a method UI. Dispose unhooks and disposes both aggregators before the base
 * dispose runs.
 */
using System.Windows;
using System.Diagnostics.CodeAnalysis;
using DM = Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Layout
{
	internal abstract class LayoutViewModelBase : ViewModelBase, ILayoutViewModelBase
	{
		/// <summary>
		/// Null for the root of the layout tree; each constructor argument chains both aggregators
		/// to this parent's aggregators.
		/// </summary>
		readonly MenuLayoutViewModelBase _parentViewModel;
		readonly ReviewAttributeAggregator _reviewAttributeAggregator;
		readonly ChangeStateAggregator _changeStateAggregator;
		bool _isVisible;
		bool _disposed;

		public abstract DM::MenuT CurrentLayout { get; }
		public abstract DM::MenuReferenceT MenuReference { get; }
		public abstract bool IsEnabled { get; }
		public abstract DM::AccessT Access { get; }

		public abstract bool InvokePostEditActions { get; set; }
		public abstract bool InvokeExitActions { get; set; }
		public abstract string NodePath { get; }
		public abstract void ForceLayoutUpdate();

		protected LayoutViewModelBase(DeviceContext deviceContext,
		                              MenuLayoutViewModelBase parentViewModel,
		                              UidLayoutContext layoutContext,
		                              IUidRendererState rendererState)
			: base(rendererState)
		{
			DeviceContext = deviceContext;
			_parentViewModel = parentViewModel;
			LayoutContext = layoutContext;
			RendererState = rendererState;

			// The parent's aggregator is read directly from the parent instance, so the parent
			// must be fully constructed before its children.
			_changeStateAggregator = new ChangeStateAggregator(parentViewModel == null ? null : parentViewModel._changeStateAggregator);
			_changeStateAggregator.PropertyChanged += OnChangeStateAggregatorPropertyChanged;
			_reviewAttributeAggregator = new ReviewAttributeAggregator(parentViewModel == null ? null : parentViewModel._reviewAttributeAggregator);
			_reviewAttributeAggregator.PropertyChanged += OnReviewAttributeAggregatorPropertyChanged;
		}

		/// <summary>
		/// Lets bindings on this view model follow the aggregated change state without observing
		/// the aggregator itself.
		/// </summary>
		void OnChangeStateAggregatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
		{
			if (eventArgs.PropertyName == "ChangeState")
				OnPropertyChanged("ChangeState");
		}

		void OnReviewAttributeAggregatorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs eventArgs)
		{
			if (eventArgs.PropertyName == "AggregatedReview")
				OnPropertyChanged("AggregatedReview");
		}

		// Has to be implemented separately from base, cannot rely on the base's implementation as it does not know about our IDisposable members.
		protected override void Dispose(bool disposing)
		{
			// The guard keeps a second Dispose from unregistering the aggregators from their
			// parents twice.
			if (_disposed)
				return;

			_disposed = true;

			// Handlers are removed before disposal so that the notification raised when an
			// aggregator unregisters from its parent cannot reach this disposed object.
			_changeStateAggregator.PropertyChanged -= OnChangeStateAggregatorPropertyChanged;
			_reviewAttributeAggregator.PropertyChanged -= OnReviewAttributeAggregatorPropertyChanged;

			DisposeObject(_changeStateAggregator);
			DisposeObject(_reviewAttributeAggregator);

			base.Dispose(disposing);
		}

		public UidLayoutContext LayoutContext { get; private set; }

		public bool AggregatedReview
		{
			get { return _reviewAttributeAggregator.AggregatedReview; }
		}

		public ChangeState ChangeState
		{
			get { return _changeStateAggregator.AggregatedChangeState; }
		}

		ILayoutViewModelBase ILayoutViewModelBase.Parent
		{
			get { return _parentViewModel; }
		}

		/// <summary>
		/// The setter raises both "IsVisible" and "Visibility", because Visibility is computed from
		/// the same field and has no setter of its own.
		/// </summary>
		public bool IsVisible
		{
			get { return _isVisible; }
			protected set
			{
				if (_isVisible == value)
					return;

				_isVisible = value;
				OnPropertyChanged("IsVisible");
				OnPropertyChanged("Visibility");
			}
		}

		public Visibility Visibility
		{
			// Maps false to Hidden rather than Collapsed, so in WPF a hidden item still takes up
			// layout space.
			get { return _isVisible ? Visibility.Visible : Visibility.Hidden; }
		}

		/// <summary>
		/// When AggregatedReview is false every item is accepted. When it is true, menus and menu
		/// references styled EditDisplay are rejected and only ParameterT, MenuT or MenuReferenceT
		/// items pass; for example, a MenuT with Style EditDisplay yields false, and a string
		/// yields false.
		/// </summary>
		public bool IsLayoutItemValid(object layoutItem)
		{
			if (!AggregatedReview)
				return true;

			if (IsEditDisplay(layoutItem))
				return false;

			return (layoutItem is DM::ParameterT)
				|| (layoutItem is DM::MenuT)
				|| (layoutItem is DM::MenuReferenceT);
		}

		/// <summary>
		/// The settings table is chosen by LayoutContext.IsMethodUi; a null child style gives
		/// RenderingOption.Default without looking in the parent's table.
		/// </summary>
		public RenderingOption GetChildMenuRenderingOption(DM::MenuStyleT parent, System.Nullable<DM::MenuStyleT> child)
		{
			MenuRenderingSettings parentSettings = LayoutContext.IsMethodUi
				? RendererState.LayoutSettings.MenusRenderingSettingsInMenuDisplay[parent]
				: RendererState.LayoutSettings.MenusRenderingSettings[parent];

			if (child.HasValue)
				return parentSettings.ChildMenuRenderingOptions[child.Value];
			else
				return RenderingOption.Default;
		}

		public RenderingOption GetContentRenderingOption(DM::MenuStyleT parent, ContentType child)
		{
			MenuRenderingSettings parentSettings = LayoutContext.IsMethodUi
				? RendererState.LayoutSettings.MenusRenderingSettingsInMenuDisplay[parent]
				: RendererState.LayoutSettings.MenusRenderingSettings[parent];

			return parentSettings.ChildContentRenderingOptions[child];
		}

		[SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "3", Justification = "Reviewed. Suppression is OK here.")]
		public DM::MenuStyleT GetDefaultChildMenuStyle(DM::MenuStyleT menu, bool childHasDataItems)
		{
			MenuRenderingSettings parentSettings = LayoutContext.IsMethodUi
				? RendererState.LayoutSettings.MenusRenderingSettingsInMenuDisplay[menu]
				: RendererState.LayoutSettings.MenusRenderingSettings[menu];

			return childHasDataItems ? parentSettings.DefaultStyleOfChildMenu : parentSettings.DefaultStyleOfEmptyChildMenu;
		}

		/// <summary>
		/// A style only counts when its Specified flag is set, so an unspecified Style field is
		/// never treated as EditDisplay.
		/// </summary>
		static bool IsEditDisplay(object layoutItem)
		{
			var menuReference = layoutItem as DM::MenuReferenceT;
			if (menuReference != null && menuReference.StyleSpecified && menuReference.Style == DM::MenuStyleT.EditDisplay)
				return true;

			var menu = layoutItem as DM::MenuT;
			return menu != null && menu.StyleSpecified && menu.Style == DM::MenuStyleT.EditDisplay;
		}

		public IUidRendererState RendererState { get; private set; }
		public DeviceContext DeviceContext { get; private set; }
		public MenuLayoutViewModelBase Parent
		{
			get { return _parentViewModel; }
		}

		/// <summary>
		/// Items registered here contribute to ChangeState of this view model and, through the
		/// aggregator chain, of every ancestor.
		/// </summary>
		public void RegisterChangeState(IItemWithChangeState child)
		{
			_changeStateAggregator.RegisterChild(child);
		}

		public void UnregisterChangeState(IItemWithChangeState child)
		{
			_changeStateAggregator.UnregisterChild(child);
		}

		protected ReviewAttributeAggregator ReviewAttributeAggregator
		{
			get { return _reviewAttributeAggregator; }
		}
	}
}
