using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Fdi.Ui.DataModel;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Layout;

namespace Fdi.Ui.ViewModel.Content
{
    /// <summary>
    /// View-model class of objects of type "vector"
    /// </summary>
    internal sealed class VectorViewModel : ViewModelBase, IVectorViewModel
    {
        private readonly Presentation.IUidRendererState _rendererState;
        #region Private Fields

        private readonly DeviceContext _deviceContext;

        /// <summary>
        /// List of view-model objects for the children of this vector
        /// </summary>
        private readonly List<IViewModelBase> _items = new List<IViewModelBase>();
        private readonly ChangeStateAggregator _changeStateAggregator;
        private ChangeState _changeState;
        private object _changeStateImage;
        private DisplayOptions _displayOptions;
        #endregion Private Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorViewModel" /> class.
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="gridHandling">Grid handling.</param>
        /// <param name="deviceContext">The device context object.</param>
        /// <param name="parentMenuLayoutViewModel">The parent menu layout view model.</param>
        /// <param name="rendererState">State of the renderer.</param>
        internal VectorViewModel(VectorT vector, 
            HandlingT gridHandling, 
            DeviceContext deviceContext, 
            LayoutViewModelBase parentMenuLayoutViewModel,
            Presentation.IUidRendererState rendererState) : base(rendererState)
        {
            // Keeps the renderer state for the child view models created below.
            _rendererState = rendererState;
            _deviceContext = deviceContext;
            // Combines the children's change states into this vector's ChangeState.
            _changeStateAggregator = new ChangeStateAggregator(null);
            // This handler is removed in Dispose before the aggregator is disposed.
            _changeStateAggregator.PropertyChanged += OnChangeStateAggregatorPropertyChanged;
            Label = vector.Heading;

            // An empty vector gets no children, and its ChangeState keeps its default.
            if (vector.Items?.Items == null || !vector.Items.Items.Any())
            {
                return;
            }

            foreach (var obj in vector.Items.Items)
            {
                var parameter = obj as ParameterT;
                if (parameter != null)
                {
                    if(gridHandling == HandlingT.ro)
                    {
                        // This writes into the ParameterT instance itself, so every holder of that
                        // object sees it as read-only.
                        parameter.Handling = HandlingT.ro;
                    }
                    // The factory may return null, and that null is still added. Items can
                    // therefore contain null entries, which Dispose tolerates with
                    // item?.Dispose().
                    _items.Add(CreateParameterViewModel(parameter, parentMenuLayoutViewModel));
                    continue;
                }

                // Items that are neither parameters nor variants are skipped.
                var variant = obj as VariantT;
                if (variant != null)
                {
                    _items.Add(new VariantViewModel(variant, _rendererState));
                }
            }
        }

        #region Overrides of ViewModelBase

        /// <summary>
        /// Handles dispose logic.
        /// </summary>
        /// <param name="disposing">Whether this object is being disposed or finalized.</param>
        protected override void Dispose(bool disposing)
        {
            foreach (var item in _items)
            {
                var changeStateItem = item as IItemWithChangeState;
                if (changeStateItem != null)
                {
                    // Children are unregistered before disposal, so the aggregator holds no
                    // disposed children.
                    _changeStateAggregator.UnregisterChild(changeStateItem);
                }

                item?.Dispose();
            }

            // Unsubscribe before disposing, so the aggregator cannot call back into this object.
            _changeStateAggregator.PropertyChanged -= OnChangeStateAggregatorPropertyChanged;
            DisposeObject(_changeStateAggregator);

            base.Dispose(disposing);
        }

        #endregion Overrides of ViewModelBase

        #region IVectorViewModel Members

        /// <summary>
        /// Gets the items of this vector
        /// </summary>
        public ReadOnlyCollection<IViewModelBase> Items => _items.AsReadOnly();

        /// <summary>
        ///     Gets or sets the change state.
        /// </summary>
        /// <value>The change state.</value>
        public ChangeState ChangeState
        {
            get => _changeState;
            private set
            {
                _changeState = value;
                // Raised on every assignment, even when the state is unchanged.
                OnPropertyChanged(nameof(ChangeState));
            }
        }

        /// <summary>
        ///     Gets or sets the icon representing the change state of a view-model item.<br />
        ///     The operation should be initiated by UI thread.
        /// </summary>
        /// <value>The change state image.</value>
        public object ChangeStateImage
        {
            get => _changeStateImage;
            set
            {
                // Throws when called off the owner thread.
                OwnerThread.VerifyAccess();
                _changeStateImage = value;
                OnPropertyChanged(nameof(ChangeStateImage));
            }
        }
        /// <summary>
        ///     Gets or sets the display options.<br />
        ///     The operation should be initiated by UI thread.
        /// </summary>
        /// <value>The display options.</value>
        public DisplayOptions DisplayOptions
        {
            get => _displayOptions;
            set
            {
                OwnerThread.VerifyAccess();
                // Setting the same value raises no notification and does not recompute the image.
                if (_displayOptions == value)
                {
                    return;
                }

                _displayOptions = value;
                // The image is updated before DisplayOptions is announced, so listeners see both
                // in step.
                UpdateChangeStateImageIfRequired();
                OnPropertyChanged(nameof(DisplayOptions));
            }
        }

        #endregion IVectorViewModel Members

        #region Methods

        private ParameterViewModelBase CreateParameterViewModel(ParameterT uidParameter, LayoutViewModelBase parentMenuLayoutViewModel)
        {
            var parameter = ParameterViewModelBase.CreateParameterViewModel(_rendererState, _deviceContext, uidParameter, parentMenuLayoutViewModel, false);
            if (parameter == null)
            {
                return null;
            }

            // Only non-null children are registered for change-state aggregation.
            _changeStateAggregator.RegisterChild(parameter);
            return parameter;
        }

        private void OnChangeStateAggregatorPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
        {
            // Only the aggregated state matters. Other aggregator properties are ignored.
            if (eventArgs.PropertyName != nameof(ChangeStateAggregator.AggregatedChangeState))
            {
                return;
            }

            ChangeState = _changeStateAggregator.AggregatedChangeState;
            UpdateChangeStateImageIfRequired();
        }

        private object GetChangeStateImage(ChangeState changeState)
        {
            switch (changeState)
            {
                case ChangeState.Modified:
                    return LocalizedResources[ResourceKey.ModifiedIconKey];
                case ChangeState.Warning:
                    return LocalizedResources[ResourceKey.WarningIconKey];
                case ChangeState.Error:
                    return LocalizedResources[ResourceKey.ErrorIconKey];
            }

            // Any other state has no icon, so the image becomes null.
            return null;
        }

        private void UpdateChangeStateImageIfRequired()
        {
            // With a custom image in use, the computed icon is not applied and the last assigned
            // image stays.
            if (!DisplayOptions.HasFlag(DisplayOptions.UseCustomChangeStateImage))
            {
                ChangeStateImage = GetChangeStateImage(ChangeState);
            }
        }

        #endregion Methods
    }
}
