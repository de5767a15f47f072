/*
 * Shows a delay message with an abort button and counts down the seconds to wait. Initialize
 * reports success first, then either finishes at once for zero seconds or starts a one-second
 * dispatcher timer. Each tick lowers RemainingSeconds, and at zero the timer is stopped and the
 * pending action is asked to finish this request. Dispose also stops the timer, and the response
 * is an empty delay message response.
 */
using System;
using System.Windows.Threading;
using DM = Fdi.Ui.DataModel;

namespace Fdi.Ui.ViewModel.PendingAction
{
	public class DelayRequestViewModel : ActionRequestViewModel
	{
		readonly PendingActionViewModel _pendingActionViewModel;
		ulong _remainingSeconds;
		DispatcherTimer _timer;

		internal DelayRequestViewModel(PendingActionViewModel pendingActionViewModel, DM::DelayMessageRequestT delayMessageRequest)
			: base(pendingActionViewModel.RendererState)
		{
			_pendingActionViewModel = pendingActionViewModel;
			Prompt = delayMessageRequest.Message;
			_remainingSeconds = delayMessageRequest.SecondsToWait;

			Buttons = new[] { new ButtonViewModel(pendingActionViewModel.AbortText, pendingActionViewModel.AbortCommand) };
		}

		public ulong RemainingSeconds
		{
			get { return _remainingSeconds; }
			private set
			{
				if (_remainingSeconds == value)
					return;

				_remainingSeconds = value;
				OnPropertyChanged("RemainingSeconds");
			}
		}

		internal override void Initialize(Action<bool> continuation)
		{
			continuation(true);

			if (_remainingSeconds == 0) {
				FinishDelay();
				return;
			}

			// This DispatcherTimer constructor starts the timer right away, ticking on the
			// renderer's dispatcher.
			_timer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, OnTimerTick, _pendingActionViewModel.RendererState.Dispatcher);
		}

		void OnTimerTick(object sender, EventArgs e)
		{
			// The guard keeps the unsigned count from wrapping below zero.
			if (_remainingSeconds > 0)
				RemainingSeconds = _remainingSeconds - 1;

			if (_remainingSeconds == 0)
				FinishDelay();
		}

		void FinishDelay()
		{
			StopTimer();
			// A request that is no longer the current one must not finish whichever request
			// replaced it.
			if (_pendingActionViewModel.CurrentActionRequest == this)
				_pendingActionViewModel.FinishCurrentActionRquest();
		}

		void StopTimer()
		{
			if (_timer == null)
				return;

			_timer.Stop();
			// Unsubscribing and dropping the timer makes a second stop, such as from Dispose after
			// finishing, a no-op.
			_timer.Tick -= OnTimerTick;
			_timer = null;
		}

		protected override void Dispose(bool disposing)
		{
			StopTimer();
			base.Dispose(disposing);
		}

		internal override string CreateResponseUidXml()
		{
			var actionResponseContent = new DM::ResponseT();
			return CreateResponseUidXmlHelper(DM::ActionResponseType.DelayMessageResponse, actionResponseContent);
		}
	}
}
