/*
 * Runs the menu's init, pre-edit, post-edit and exit action lists as a reference-counted,
 * asynchronous state machine that can nest under a parent controller. The first InitializeUsage
 * brings the parent up, then runs init and pre-edit actions, and completes every waiting
 * continuation; later callers only bump the usage count. When UninitializeUsage drops the count to
 * zero, post-edit and exit actions run and then the parent is released. Requests arriving
 * mid-transition are queued and served when the transition ends, including restarting
 * initialization right after a teardown. Empty action lists still complete asynchronously through
 * the renderer dispatcher, and the UI is disabled while the device runs an action.
 */
using System;
using System.Collections.Generic;

using DM = Fdi.Ui.DataModel;
using Fdi.Ui.Presentation;

using ActionType = Fdi.Ui.Presentation.ActionType;

namespace Fdi.Ui.ViewModel.Layout
{
	internal sealed class MenuActionController
	{
		/// <summary>
		/// Initialization moves through InitializingParent (only with a parent), InvokingInitAction
		/// and InvokingPreEditAction to Initialized; teardown moves through InvokingPostEditAction,
		/// InvokingExitAction and UninitializingParent back to Uninitialized.
		/// </summary>
		enum State
		{
			Uninitialized,
			InitializingParent,
			InvokingInitAction,
			InvokingPreEditAction,
			Initialized,
			InvokingPostEditAction,
			InvokingExitAction,
			UninitializingParent,
		}

		readonly DeviceContext _deviceContext;
		readonly IUidRendererState _rendererState;
		readonly MenuActionController _parent;

		DM::ActionListT _initActions;
		DM::ActionListT _preEditActions;
		DM::ActionListT _postEditActions;
		DM::ActionListT _exitActions;

		State _state;
		/// <summary>
		/// Counts callers that have completed InitializeUsage successfully and not yet called
		/// UninitializeUsage.
		/// </summary>
		int _usageCount;
		/// <summary>
		/// Non-null only while continuations are waiting for an initialization in progress or for
		/// one that will restart after the current teardown.
		/// </summary>
		List<Action<bool>> _requestsWaitingForInitialization;
		Action _requestWaitingForUninitialization;

		public MenuActionController(DeviceContext deviceContext, IUidRendererState rendererState, MenuActionController parent = null)
		{
			_deviceContext = deviceContext;
			_rendererState = rendererState;
			_parent = parent;

			_state = State.Uninitialized;
			_usageCount = 0;
			_requestsWaitingForInitialization = null;
			InvokePostEditActions = true;
			InvokeExitActions = true;
		}

		public void SetActions(DM::ActionListT initActions, DM::ActionListT preEditActions, DM::ActionListT postEditActions, DM::ActionListT exitActions)
		{
			_initActions = initActions;
			_preEditActions = preEditActions;
			_postEditActions = postEditActions;
			_exitActions = exitActions;
		}

		/// <summary>
		/// Example: A arrives while Uninitialized, which starts the sequence with list [A]; B
		/// arrives during InvokingInitAction, giving [A, B]; on success both are called with true
		/// and _usageCount rises by 2.
		/// </summary>
		public void InitializeUsage(Action<bool> continuation)
		{
			switch (_state)
			{
				case State.Initialized:
					++_usageCount;
					continuation(true);
					break;
				case State.InitializingParent:
				case State.InvokingInitAction:
				case State.InvokingPreEditAction:
					// Currently being initialized, delay.
					_requestsWaitingForInitialization.Add(continuation);
					break;
				case State.InvokingPostEditAction:
				case State.InvokingExitAction:
				case State.UninitializingParent:
					// Currently being uninitialized, delay.
					if (_requestsWaitingForInitialization == null)
						_requestsWaitingForInitialization = new List<Action<bool>> { continuation };
					else
						_requestsWaitingForInitialization.Add(continuation);
					break;
				case State.Uninitialized:
				default:
					_requestsWaitingForInitialization = new List<Action<bool>> { continuation };
					if (_parent != null) {
						_state = State.InitializingParent;
						_parent.InitializeUsage(InitializeParentUsageCompleted);
					} else {
						InvokeInitAction(InvokeInitActionCompleted);
					}
					break;
			}
		}

		/// <summary>
		/// Only the call that brings the count to zero starts teardown; its continuation is held
		/// until the parent has been released.
		/// </summary>
		public void UninitializeUsage(Action continuation)
		{
			--_usageCount;
			if (_usageCount > 0) {
				continuation();
			} else {
				_requestWaitingForUninitialization = continuation;
				InvokePostEditAction();
			}
		}

		public bool InvokePostEditActions { get; set; }
		public bool InvokeExitActions { get; set; }

		void InitializeParentUsageCompleted(bool succeeded)
		{
			if (!succeeded) {
				ReportInitializationCompletion(false);
				return;
			}

			InvokeInitAction(InvokeInitActionCompleted);
		}

		/// <summary>
		/// An empty list still completes through Dispatcher.BeginInvoke, so the continuation never
		/// runs inside the caller's stack.
		/// </summary>
		void InvokeInitAction(Action<bool> continuation)
		{
			_state = State.InvokingInitAction;

			if (_initActions == null || _initActions.Action == null || _initActions.Action.Length == 0) {
				_rendererState.Dispatcher.BeginInvoke((Action)(() => continuation(true)));
				return;
			}

			DM::ActionT[] actions = _initActions.Action;
			_rendererState.IsUiEnabled = false;
			// The whole action array is handed to the device context, named by its first entry;
			// the callback's return value is null.
			_deviceContext.ExecuteAction(actions[0].Name, actions[0].Help, actions, ActionType.ImplicitAction, (succeeded) => {
				continuation(succeeded);
				return null;
			});
		}

		/// <summary>
		/// A failed init action skips the exit actions and only releases the parent usage obtained
		/// earlier before reporting failure.
		/// </summary>
		void InvokeInitActionCompleted(bool succeeded)
		{
			_rendererState.IsUiEnabled = true;

			if (!succeeded) {
				if (_parent != null)
				{
					_state = State.UninitializingParent;
					_parent.UninitializeUsage(() => ReportInitializationCompletion(false));
				}
				else
				{
					ReportInitializationCompletion(false);
				}

				return;
			}

			InvokePreEditAction(InvokePreEditActionCompleted);
		}

		void InvokePreEditAction(Action<bool> continuation)
		{
			_state = State.InvokingPreEditAction;

			if (_preEditActions == null || _preEditActions.Action == null || _preEditActions.Action.Length == 0) {
				_rendererState.Dispatcher.BeginInvoke((Action)(() => continuation(true)));
				return;
			}

			_rendererState.IsUiEnabled = false;
			DM::ActionT[] actions = _preEditActions.Action;
			_deviceContext.ExecuteAction(actions[0].Name, actions[0].Help, actions, ActionType.ImplicitAction, (succeeded) => {
				continuation(succeeded);
				return null;
			});
		}

		/// <summary>
		/// When pre-edit fails, init has already run, so exit actions run before the parent is
		/// released and failure is reported.
		/// </summary>
		void InvokePreEditActionCompleted(bool succeeded)
		{
			_rendererState.IsUiEnabled = true;

			if (!succeeded) {
				InvokeExitAction(InvokeExitActionAfterFailedInitializationCompleted);
				return;
			}

			_state = State.Initialized;
			ReportInitializationCompletion(true);
		}

		void InvokeExitAction(Action continuation)
		{
			_state = State.InvokingExitAction;

			// Exit actions are skipped when InvokeExitActions is false; the device result is
			// ignored and teardown always continues.
			if (!InvokeExitActions || _exitActions == null || _exitActions.Action == null || _exitActions.Action.Length == 0) {
				_rendererState.Dispatcher.BeginInvoke((Action)continuation);
				return;
			}

			_rendererState.IsUiEnabled = false;
			DM::ActionT[] actions = _exitActions.Action;
			_deviceContext.ExecuteAction(actions[0].Name, actions[0].Help, actions, ActionType.ImplicitAction, (succeeded) => {
				continuation();
				return null;
			});
		}

		void InvokeExitActionAfterFailedInitializationCompleted()
		{
			_rendererState.IsUiEnabled = true;

			if (_parent != null)
			{
				_state = State.UninitializingParent;
				_parent.UninitializeUsage(() => ReportInitializationCompletion(false));
			}
			else
			{
				ReportInitializationCompletion(false);
			}
		}

		/// <summary>
		/// On failure the state returns to Uninitialized and the usage count is left unchanged, so
		/// failed callers need not call UninitializeUsage.
		/// </summary>
		void ReportInitializationCompletion(bool succeeded)
		{
			_state = succeeded ? State.Initialized : State.Uninitialized;
			if (succeeded)
				_usageCount += _requestsWaitingForInitialization.Count;

			var requests = _requestsWaitingForInitialization;
			_requestsWaitingForInitialization = null;

			foreach (var continuation in requests)
				continuation(succeeded);
		}

		void InvokePostEditAction()
		{
			_state = State.InvokingPostEditAction;

			// InvokePostEditActions set to false suppresses post-edit actions for one teardown
			// only, because InvokePostEditActionCompleted resets it to true.
			if (!InvokePostEditActions || _postEditActions == null || _postEditActions.Action == null || _postEditActions.Action.Length == 0) {
				_rendererState.Dispatcher.BeginInvoke((Action)InvokePostEditActionCompleted);
				return;
			}

			_rendererState.IsUiEnabled = false;
			DM::ActionT[] actions = _postEditActions.Action;
			_deviceContext.ExecuteAction(actions[0].Name, actions[0].Help, actions, ActionType.ImplicitAction, (succeeded) => {
				InvokePostEditActionCompleted();
				return null;
			});
		}

		void InvokePostEditActionCompleted()
		{
			_rendererState.IsUiEnabled = true;
			InvokePostEditActions = true;
			InvokeExitAction(InvokeExitActionCompleted);
		}

		void InvokeExitActionCompleted()
		{
			// Resetting the flag means a false value opts out of exit actions for one teardown
			// only.
			InvokeExitActions = true;
			_rendererState.IsUiEnabled = true;

			if (_parent != null)
			{
				_state = State.UninitializingParent;
				_parent.UninitializeUsage(ReportUninitializationCompletion);
			}
			else
			{
				ReportUninitializationCompletion();
			}
		}

		void ReportUninitializationCompletion()
		{
			_state = State.Uninitialized;
			// Continuations queued during teardown mean initialization must start again.
			bool reinitialize = _requestsWaitingForInitialization != null && _requestsWaitingForInitialization.Count > 0;
			if (reinitialize)
				_state = _parent != null ? State.InitializingParent : State.InvokingInitAction;

			var uninitializeCompleted = _requestWaitingForUninitialization;
			_requestWaitingForUninitialization = null;
			uninitializeCompleted();

			if (reinitialize) {
				if (_parent != null) {
					// This method runs as the parent's uninitialize continuation, so re-acquiring
					// the parent is deferred until the parent's own call has returned.
					_rendererState.Dispatcher.BeginInvoke((Action)(() => {
						_state = State.InitializingParent;
						_parent.InitializeUsage(InitializeParentUsageCompleted);
					}));
				} else {
					InvokeInitAction(InvokeInitActionCompleted);
				}
			}
		}
	}
}
