/*
 * Builds the view model for a layout grid. It copies label, help, visibility, orientation and
 * handling from the grid description and creates a VectorViewModel for each vector. Each vector
 * receives the grid's handling along with the shared device context, parent layout and renderer
 * state. Each later Update with a GridT replaces the vectors and disposes the old ones, and
 * Dispose releases the ones still held.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

namespace Fdi.Ui.ViewModel.Content
{
    internal sealed class GridViewModel : ViewModelBase, IGridViewModel
    {
        private readonly DeviceContext _deviceContext;
        private readonly Fdi.Ui.ViewModel.Layout.LayoutViewModelBase _parentLayoutViewModel;
        private readonly IUidRendererState _rendererState;

        private bool _isVisible;

        private OrientationT _orientation;
        private HandlingT _handling;

        /// <summary>
        /// Owned by this grid: each vector in it is disposed when replaced or when the grid is
        /// disposed.
        /// </summary>
        private List<IVectorViewModel> _vectors = new List<IVectorViewModel>();

        internal GridViewModel(Fdi.Ui.DataModel.GridT grid, DeviceContext deviceContext, Fdi.Ui.ViewModel.Layout.LayoutViewModelBase parentLayoutViewModel, Fdi.Ui.Presentation.IUidRendererState rendererState)
            : base(rendererState)
        {
            _deviceContext = deviceContext;
            _parentLayoutViewModel = parentLayoutViewModel;
            _rendererState = rendererState;
            Update(grid);
        }

        protected override void Dispose(bool disposing)
        {
            if (_vectors != null)
            {
                foreach (var vector in _vectors)
                {
                    vector.Dispose();
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Input that is not a GridT skips the grid refresh but still reaches the base update.
        /// </summary>
        internal override void Update(object updatedLayout)
        {
            Fdi.Ui.DataModel.GridT grid = updatedLayout as Fdi.Ui.DataModel.GridT;
            if (grid != null)
            {
                UpdateGrid(grid);
            }

            base.Update(updatedLayout);
        }

        private void UpdateGrid(Fdi.Ui.DataModel.GridT grid)
        {
            Label = grid.Label;
            Help = grid.Help;

            // IF Visibility  is missing(not YES or NO), Defualt Visibility – Show GRID
            IsVisible = !grid.VisibilitySpecified || grid.Visibility;

            _orientation = grid.Orientation;
            _handling = grid.Handling;

            // With no vectors in the update, the existing vectors stay in place and none of the
            // notifications at the end are raised, although orientation and handling were already
            // overwritten.
            if (grid.VectorList == null || grid.VectorList.Vector == null || (grid.VectorList.Vector.Any() == false))
            {
                return;
            }

            // New vectors are built and swapped in before the old ones are disposed, so the field
            // never holds disposed vectors.
            var oldVectors = _vectors;
            _vectors = new List<IVectorViewModel>();
            foreach (VectorT vector in grid.VectorList.Vector)
            {
                _vectors.Add(new VectorViewModel(vector, grid.Handling, _deviceContext, _parentLayoutViewModel, _rendererState));
            }

            if (oldVectors != null)
            {
                foreach (var t in oldVectors)
                {
                    t.Dispose();
                }

                // Clearing also empties any read-only wrapper handed out earlier by Vectors, since
                // AsReadOnly wraps the list rather than copying it.
                oldVectors.Clear();
            }

            OnPropertyChanged("Vectors");
            OnPropertyChanged("Handling");
            OnPropertyChanged("Orientation");
        }

        public ILayoutViewModelBase ParentViewModel { get { return _parentLayoutViewModel; } }

        /// <summary>
        /// Gets or sets the IsVisible
        /// </summary>
        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }

            set
            {
                _isVisible = value;
                OnPropertyChanged("IsVisible");
                OnPropertyChanged("Visibility");
            }
        }

        /// <summary>
        /// Gets or sets the UI Visibility of this grid
        /// </summary>
        public Visibility Visibility
        {
            get
            {
                if (this.IsVisible == false)
                {
                    // Hidden rather than Collapsed, so a hidden grid still takes up its layout
                    // space.
                    return Visibility.Hidden;
                }

                return Visibility.Visible;
            }
        }

        public ReadOnlyCollection<IVectorViewModel> Vectors
        {
            get
            {
                // Returns a read-only view of the current list; after a later update that replaces
                // the list, this view no longer follows the grid's vectors.
                return _vectors.AsReadOnly();
            }
        }

        public OrientationT Orientation
        {
            get
            {
                return _orientation;
            }
        }

        public HandlingT Handling
        {
            get
            {
                return _handling;
            }
        }
    }
}
