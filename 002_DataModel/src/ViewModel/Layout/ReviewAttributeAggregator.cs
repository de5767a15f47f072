using System.ComponentModel;

namespace Fdi.Ui.ViewModel.Layout
{
	// Aggregates the review attribute of a menu with those of the menus it stands in: a layout is in review
	// when its own menu or any enclosing menu is marked for review.
	internal sealed class ReviewAttributeAggregator : INotifyPropertyChanged, System.IDisposable
	{
		readonly ReviewAttributeAggregator _parent;
		bool _review;
		bool _aggregatedReview;

		internal ReviewAttributeAggregator(ReviewAttributeAggregator parent)
		{
			_parent = parent;
			if (_parent != null)
			{
				_parent.PropertyChanged += OnParentPropertyChanged;
				// Takes the parent's value at once, so the aggregate holds before Review is first
				// set.
				_aggregatedReview = _parent.AggregatedReview;
			}
		}

		public bool Review
		{
			get { return _review; }
			// Setting re-evaluates the aggregate. A change event is raised only when the aggregate
			// changes.
			set
			{
				_review = value;
				UpdateAggregatedReview();
			}
		}

		public bool AggregatedReview
		{
			get { return _aggregatedReview; }
		}

		public void Dispose()
		{
			// Stops the parent from keeping this aggregator reachable and updating it after
			// disposal.
			if (_parent != null)
				_parent.PropertyChanged -= OnParentPropertyChanged;
		}

		void OnParentPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
			if (eventArgs.PropertyName == "AggregatedReview")
				UpdateAggregatedReview();
		}

		void UpdateAggregatedReview()
		{
			bool aggregatedReview = _review || (_parent != null && _parent.AggregatedReview);
			if (aggregatedReview == _aggregatedReview)
				return;

			_aggregatedReview = aggregatedReview;
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("AggregatedReview"));
		}

		public event PropertyChangedEventHandler PropertyChanged;
	}
}
