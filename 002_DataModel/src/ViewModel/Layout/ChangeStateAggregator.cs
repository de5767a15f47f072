/*
 * Combines the change states of registered child items into one value, the highest child state in
 * enum order, and raises PropertyChanged when that value moves. Children are registered
 * explicitly, and the aggregator listens to each child's "ChangeState" notifications to recompute.
 * An aggregator built with a parent registers itself as that parent's child, so a change deep in a
 * tree flows upward one level per notification. Disposing a child aggregator detaches it from its
 * parent.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Fdi.Ui.Common.Utilities;

namespace Fdi.Ui.ViewModel.Layout
{
	// Aggregates the change states of a collection of IItemWithChangeState instances
	// (itself implementing the IItemWithChangeState interface, so ChangeStateAggregators can be nested).
	internal sealed class ChangeStateAggregator : IItemWithChangeState, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
	{
		/// <summary>
		/// Set only through the constructor; when non-null, this instance is one of the parent's
		/// children until Dispose.
		/// </summary>
		readonly ChangeStateAggregator _parent;
		readonly List<IItemWithChangeState> _children = new List<IItemWithChangeState>();

		bool _disposed = false;
		/// <summary>
		/// Cached result of AggregateChangeState; it starts at the enum's default and is replaced
		/// only by UpdateAggregatedChangeStateIfNecessary.
		/// </summary>
		ChangeState _aggregatedChangeState;


		internal ChangeStateAggregator(ChangeStateAggregator parent = null)
		{
			_parent = parent;

			if (parent != null)
				_parent.RegisterChild(this);
		}

		/// <summary>
		/// The child is added and the aggregate recomputed before subscribing, so registering
		/// raises events only if the new child alone changes the maximum.
		/// </summary>
		public void RegisterChild(IItemWithChangeState child)
		{
			_children.Add(child);
			UpdateAggregatedChangeStateIfNecessary();
			child.PropertyChanged += OnChildPropertyChanged;
		}

		/// <summary>
		/// Unsubscribing first means a late notification from the removed child can no longer
		/// trigger a recompute that would include it.
		/// </summary>
		public void UnregisterChild(IItemWithChangeState child)
		{
			child.PropertyChanged -= OnChildPropertyChanged;
			_children.Remove(child);
			UpdateAggregatedChangeStateIfNecessary();
		}

		/// <summary>
		/// A root aggregator has nothing to detach from, so Dispose returns early for it without
		/// setting _disposed; a child unregisters from its parent at most once.
		/// </summary>
		public void Dispose()
		{
			if (_disposed || _parent == null)
				return;

			_disposed = true;
			_parent.UnregisterChild(this);
		}

		ChangeState IItemWithChangeState.ChangeState
		{
			get { return _aggregatedChangeState; }
		}

		public ChangeState AggregatedChangeState
		{
			get { return _aggregatedChangeState; }
		}

		/// <summary>
		/// Only "ChangeState" notifications from senders that implement IItemWithChangeState
		/// trigger a recompute; other property names are ignored.
		/// </summary>
		void OnChildPropertyChanged(object sender, PropertyChangedEventArgs eventArgs)
		{
			if (eventArgs.PropertyName == "ChangeState")
			{
				var itemWithChangeState = sender as IItemWithChangeState;
				if (itemWithChangeState != null)
					UpdateAggregatedChangeStateIfNecessary();
			}
		}

		/// <summary>
		/// Both "AggregatedChangeState" and "ChangeState" are raised, the second being the name a
		/// parent aggregator or LayoutViewModelBase listens for.
		/// </summary>
		void UpdateAggregatedChangeStateIfNecessary()
		{
			var newAggregatedChangeState = AggregateChangeState();
			if (newAggregatedChangeState != _aggregatedChangeState)
			{
				_aggregatedChangeState = newAggregatedChangeState;
				OnPropertyChanged("AggregatedChangeState");
				OnPropertyChanged("ChangeState");
			}
		}

		/// <summary>
		/// Takes the maximum by enum ordering, starting from NotModified, so an empty child list
		/// yields NotModified.
		/// </summary>
		ChangeState AggregateChangeState()
		{
			var aggregatedPendingUpdate = ChangeState.NotModified;
			foreach (IItemWithChangeState child in _children) {
				if (aggregatedPendingUpdate < child.ChangeState) {
					aggregatedPendingUpdate = child.ChangeState;
				}
			}
			return aggregatedPendingUpdate;
		}

		public event PropertyChangedEventHandler PropertyChanged;
		private void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = this.PropertyChanged;
			if (handler != null) {
				var args = new PropertyChangedEventArgs(propertyName);
				handler(this, args);
			}
		}

		[System.Diagnostics.Conditional("DEBUG")]
		[System.Diagnostics.DebuggerStepThrough]
		private void VerifyPropertyName(string propertyName)
		{
			// Verify that the property name matches a real,  
			// public, instance property on this object.
			if (TypeDescriptor.GetProperties(this)[propertyName] == null) {
				string msg = "Invalid property name: " + propertyName;
			}
		}
	}
}
