/*
 * Owns the data store, layout subscriptions and action controller for one edit context.
 * Construction starts an asynchronous chain: the DataItemStore reports to OnDataItemStoreCreated,
 * which on success creates the LayoutSubscriptionManager, whose completion reports the overall
 * result to the caller's callback. Lifetime is reference-counted. When the count drops to zero,
 * the store and then the subscription manager are uninitialized in sequence, the edit context is
 * told the UI closed, and Uninitialized is raised. Executing an action holds an extra reference
 * while the sequence runs.
 */
using System;
using System.Diagnostics;
using System.Windows;

using Fdi.Ui.Common;
using Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;
using Fdi.Ui.View;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Frame;

using System.Windows.Threading;

namespace Fdi.Ui.ViewModel
{
	/// <summary>
	/// Encapsulates a communication channel to a device (more generally to an EditContext) and
	/// maintains state related to the communication channel.
	/// </summary>
	internal class DeviceContext
	{
		private readonly IUidRendererState _rendererState;
		private readonly IEditContext      _editContext;
		private readonly ActionExecutionController _actionExecutionController;
		private readonly DataItemStore _dataItemStore;

		private LayoutSubscriptionManager _layoutSubscriptionManager;
		/// <summary>
		/// Starts at zero; only a release that brings it back to exactly zero starts teardown.
		/// </summary>
		private int _referenceCount;
		/// <summary>
		/// Cleared after its single invocation. That call carries null on success, or the exception
		/// from whichever creation step failed.
		/// </summary>
		private Action<DeviceContext, Exception> _complectionCallback;

		public DeviceContext(IUidRendererState rendererState, IEditContext editContext, Action<DeviceContext, Exception> completionCallback)
		{
			_rendererState	= rendererState;
			_editContext	= editContext;
			_complectionCallback = completionCallback;

			_actionExecutionController = new ActionExecutionController(rendererState, _editContext);

			bool	server = rendererState.Context == Context.Server;
			// The store's creation callback continues the chain; the layout subscription manager
			// is not created until the store reports success.
			_dataItemStore = new DataItemStore(editContext.DeviceModel, rendererState.Trace, rendererState.Dispatcher, server, OnDataItemStoreCreated);
			_referenceCount = 0;
		}

		void OnDataItemStoreCreated(Exception ex)
		{
			if (ex != null)
			{
				// A store failure ends the chain here: no subscription manager is created and the
				// caller receives the exception.
				Trace(TraceEventTypes.Error, ex.ToString());
				_complectionCallback(this, ex);
				_complectionCallback = null;
				return;
			}

			_layoutSubscriptionManager = new LayoutSubscriptionManager(_editContext.DeviceModel, _rendererState, OnLayoutSubscriptionManagerCreated);
		}
		void OnLayoutSubscriptionManagerCreated(Exception ex)
		{
			if (ex != null)
			{
				// The store was created successfully, so it is torn down again. The result of that
				// teardown is ignored by the empty callback.
				_dataItemStore.Uninitialize((_) => { });
			}

			// Reached on both success and failure; ex is null on success.
			_complectionCallback(this, ex);
			_complectionCallback = null;
		}

		void Trace(TraceEventTypes traceEventType, string message)
		{
			if (_rendererState.Trace != null)
				_rendererState.Trace.TraceEvent(traceEventType, string.Empty, message);

			// Written to the diagnostics trace whether or not the host supplied a trace.
			System.Diagnostics.Trace.WriteLine(message);
		}

		// Raises UX event.
		public event EventHandler Uninitialized;

		public void AddReference()
		{
			_referenceCount += 1;
		}

		/// <summary>
		/// The caller must assume this method will always behave asynchronously.
		/// Only returns true / false to say whether other references were queried.
		/// </summary>
		/// <returns></returns>
		public bool ReleaseReference()
		{
			_referenceCount -= 1;
			if (_referenceCount == 0)
			{
				// Teardown continues through DataItemStoreUninitialized and
				// LayoutSubscriptionManagerUnitinialized, so true only means teardown has started.
				_dataItemStore.Uninitialize(DataItemStoreUninitialized);
				return true;
			}

			return false;
		}

		void DataItemStoreUninitialized(Exception exception)
		{
			if (exception != null)
			{
				Trace(TraceEventTypes.Error, "Failed to unitinialize DataItemStore. " + exception.Message);
			}

			// A store failure is only traced; the subscription manager is uninitialized anyway, so
			// teardown carries on to the UI-closed step.
			_layoutSubscriptionManager.Uninitialize(LayoutSubscriptionManagerUnitinialized);
		}

		void LayoutSubscriptionManagerUnitinialized(Exception exception)
		{
			if (exception != null)
			{
				Trace(TraceEventTypes.Error, "Failed to unitinialize LayoutSubscriptionManager. " + exception.Message);
			}

			// Raises UI event
			// This can be called for:
			// 1. When the last standard UI is closed
			// 2. When the custom UI is closed
			// 3. When the standard is closed and no subsequent custom UI open.
			try
			{
				// Exceptions from UiClosed are caught and reported as non-terminating, so the
				// Uninitialized event below is still raised.
				_editContext.UiClosed();
			}
			catch (Exception exception2)
			{
				Trace(TraceEventTypes.Error, "Unhandled exception while calling IEditContext.UiClosed. " + exception2.Message);
				_rendererState.RaiseUnhandledExceptionEvent(this, new UnhandledExceptionEventArgs(exception2, isTerminating: false));
			}

			if (Uninitialized != null)
				Uninitialized(this, EventArgs.Empty);
		}

		public IEditContext            EditContext             { get { return _editContext; } }
		public LayoutSubscriptionManager LayoutSubscriptionManager { get { return _layoutSubscriptionManager; } }
		public DataItemStore DataItemStore { get { return _dataItemStore; } }

		public void ExecuteAction(string title, string help, ActionT[] action, ActionType actionType, Func<bool, ActionExecutionInfo> completionCallback)
		{
			AddReference();
			// The reference taken above is released in this wrapper before the caller's callback
			// runs. The bool is passed through unchanged and the callback's result is returned.
			var actionExecutionInfo = new ActionExecutionInfo(title, help, action, actionType, info => { ReleaseReference(); return completionCallback(info); });
			_actionExecutionController.ExecuteActionSequence(actionExecutionInfo);
		}

		// uActions for the ActionListT.
		public void ExecuteActionList(ActionListT actionList, Func<bool, ActionExecutionInfo> continuation)
		{
			// A null list, a null action array or an empty one calls the continuation
			// synchronously with true and runs nothing.
			if (actionList == null || actionList.Action == null || actionList.Action.Length == 0)
				continuation(true);
			else
			{
				var action = actionList.Action;
				// The first action's label and help title the whole sequence. For example, with
				// three actions only action[0] supplies them.
				var label = action[0].Label;
				var help = action[0].Help;
				ExecuteAction(label, help, action, ActionType.ImplicitAction, continuation);
			}
		}
	}
}
