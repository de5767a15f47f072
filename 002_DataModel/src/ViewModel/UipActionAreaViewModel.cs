/*
 * Backs an action area with WPF commands for standard actions such as ok and apply, and for
 * application-specific actions supplied by the host. Actions run through Begin/End asynchronous
 * calls. Each completion callback is queued to the dispatcher captured at construction before End
 * is called, and failures are traced rather than thrown. Changes to either action set are
 * re-raised as this object's own events on that same dispatcher. The combined OK command runs
 * apply and then ok, and is enabled only when both of those items are present and enabled.
 */
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;

using Fdi.Ui.Common;
using Fdi.Ui.View;
using Fdi.Ui.ViewModel.Content;
using uFDI.Infrastructure.Dtm.Ui;
using uFDI.Infrastructure.Datatypes;
using uFDI.Infrastructure.Frame;

using System.Windows.Threading;
using System;
using System.Linq;

namespace Fdi.Ui.ViewModel
{
    using ResourceKey = Fdi.Ui.View.ResourceKey;
    public sealed class UipActionAreaViewModel
        : IUipActionAreaViewModel
    {
        private readonly ITrace _trace;
        private readonly Dispatcher _dispatcher;

        public UipActionAreaViewModel(IStandardActions standardActions, 
                                      IApplicationSpecificActions applicationSpecificActions,
                                      LocalizedResources localizedResources, 
                                      CultureInfo currentCulture,
                                      ITrace trace)
        {
            // All later callbacks and events are queued to this dispatcher, which belongs to the
            // thread that calls the constructor.
            _dispatcher = Dispatcher.CurrentDispatcher;
            StandardActions = standardActions;
            CurrentCulture = currentCulture;
            _trace = trace;

            ApplicationSpecificActions = applicationSpecificActions;
            // The OK command ignores its parameter. The other two expect the action item bound to
            // the button as their parameter.
            StandardActionOkClickCommand = new DelegateCommand(ExecuteStandardOkAction, obj => CanExecuteOkStandardAction());
            StandardActionClickCommand = new DelegateCommand(ExecuteStandardAction, CanExecuteStandardAction);
            AppSpecificActionClickCommand = new DelegateCommand(ExecuteAppSpecificAction, CanExecuteAppSepecificAction);

            // Either provider may be null; in that case no set-change events are forwarded for it.
            if (StandardActions != null)
                StandardActions.StandardActionItemSetChanged += OnStandardActionItemSetChanged;

            if (ApplicationSpecificActions != null)
                ApplicationSpecificActions.ApplicationSpecificActionItemSetChanged += OnApplicationSpecificActionItemSetChanged;

            // Button texts are read once here into get-only properties.
            OkButtonContent = localizedResources[ResourceKey.OkTextKey];
            ApplyButtonContent = localizedResources[ResourceKey.ApplyTextKey];
            CancelButtonContent = localizedResources[ResourceKey.CancelTextKey];
            HelpButtonContent = localizedResources[ResourceKey.HelpTextKey];
        }

        public IStandardActions StandardActions { get; }

        public IApplicationSpecificActions ApplicationSpecificActions { get; }

        public ICommand StandardActionClickCommand { get; }

        public ICommand AppSpecificActionClickCommand { get; }

        public ICommand StandardActionOkClickCommand { get; }

        public object OkButtonContent { get; } 

        public object ApplyButtonContent { get; } 

        public object CancelButtonContent { get; }

        public object HelpButtonContent { get; }

        public CultureInfo CurrentCulture { get; }


        public event StandardActionItemEventHandler StandardActionItemSetChanged;
        public event AppSpecificActionItemEventHandler AppSpecificActionItemSetChanged;

        void OnApplicationSpecificActionItemSetChanged(uDTMList<ApplicationSpecificActionItem> newActionItemSet)
        {
            // Provider events may arrive off the UI thread. BeginInvoke queues the re-raise on the
            // dispatcher and returns without waiting.
            _dispatcher.BeginInvoke((Action)(() =>
            {
                AppSpecificActionItemSetChanged?.Invoke(newActionItemSet);
            }));
        }

        void OnStandardActionItemSetChanged(uDTMList<StandardActionItem> newActionItemSet)
        {
            _dispatcher.BeginInvoke((Action)(() =>
            {
                StandardActionItemSetChanged?.Invoke(newActionItemSet);
            }));
        }

        private bool CanExecuteOkStandardAction()
        {
            // Requires at least two items plus enabled ok and apply entries. For example, a set
            // holding only ok and cancel fails because apply is missing.
            return StandardActions != null && StandardActions.ActionItemSet.Count >= 2
                && IsStandardActionEnabled(StandardActionId.ok)
                && IsStandardActionEnabled(StandardActionId.apply);
        }

        private bool IsStandardActionEnabled(StandardActionId actionId)
        {
            // A missing item counts as disabled; with duplicate ids, the first match decides.
            var standardActionItem = StandardActions.ActionItemSet.FirstOrDefault(x => x.ActionId == actionId);
            return standardActionItem != null && standardActionItem.Enabled;
        }

        private void ExecuteStandardOkAction(object parameter)
        {
           // The apply continuation ignores its exception argument, so ok is requested after apply
           // completes whether or not apply failed. Ok's own result is discarded.
           this.InvokeStandardAction(StandardActionId.apply, _ => this.InvokeStandardAction(StandardActionId.ok, x => {}));
        }
       
        private bool CanExecuteStandardAction(object parameter)
        {
            // The parameter must be a StandardActionItem: null gives a NullReferenceException and
            // any other type an InvalidCastException.
            var standardActionItem = (StandardActionItem) parameter;
            return standardActionItem.Enabled;
        }

        private void ExecuteStandardAction(object parameter)
        {
            var actionId = ((StandardActionItem) parameter).ActionId;
            this.InvokeStandardAction(actionId, _ => {}); 
        }

        private void InvokeStandardAction(StandardActionId standardActionId, Action<Exception> continuation)
        {
            try
            {
                // The completion callback may run on another thread, so EndInvokeStandardAction
                // and the continuation are deferred to the dispatcher.
                StandardActions.BeginInvokeStandardAction(standardActionId,
                    result => 
                    {
                        _dispatcher.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                                StandardActions.EndInvokeStandardAction(result);
                                // The continuation receives null only when EndInvokeStandardAction
                                // did not throw.
                                continuation(null);
                            }
                            catch (Exception ex)
                            {
                                TraceException("StandardActionInvocation", ex);
                                continuation(ex);
                            }
                        }));
                    }, null);
            }
            catch (Exception ex)
            {
                // Covers a synchronous throw from BeginInvokeStandardAction; here the continuation
                // runs on the calling thread straight away.
                TraceException("StandardActionInvocation", ex);
                continuation(ex);
            }
            
        }

        private bool CanExecuteAppSepecificAction(object parameter)
        {
            // Same cast rules as CanExecuteStandardAction, but for ApplicationSpecificActionItem.
            var actionItem = (ApplicationSpecificActionItem) parameter;
            return actionItem.Enabled;
        }

        private void ExecuteAppSpecificAction(object parameter)
        {
            try
            {
                var actionId = ((ApplicationSpecificActionItem) parameter).ActionId;
                // Unlike standard actions there is no continuation: success is silent, and
                // failures, whether synchronous or from EndInvoke, are only traced.
                ApplicationSpecificActions.BeginInvokeApplicationSpecificAction(actionId, result => 
                {
                    _dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                            ApplicationSpecificActions.EndInvokeApplicationSpecificAction(result);
                        }
                        catch (Exception ex)
                        {
                            TraceException("ApplicationSpecificActionInvocation", ex);
                        }
                    }));
                }, null);
            }
            catch (Exception ex)
            {
                TraceException("ApplicationSpecificActionInvocation", ex);
            }
        }

        private void TraceException(string context, Exception exception)
        {
            // Uses the host trace when present. If that call throws, a notice is written and the
            // message falls through to the diagnostics trace. Without a host trace, only the
            // diagnostics trace receives the message.
            if (_trace != null)
            {
                try
                {
                    _trace.TraceData(TraceEventTypes.Error, context, exception.Message);
                    return;
                }
                catch (Exception)
                {
                    System.Diagnostics.Trace.WriteLine("Failed to trace message using trace API supplied by Host.");
                }
            }
            System.Diagnostics.Trace.WriteLine(exception.Message);
        }
    }
}
