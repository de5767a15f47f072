/*
 * Renders a UI description, exposing its menu tree, root menu and layout view models, trace level
 * and status UI, and closes through a Begin/End pair given a cancelled flag.
 */
using System;
using System.Windows;
using uFDI.Infrastructure.Frame;

namespace Fdi.Ui
{
	public interface IUidRenderer
	{
		FrameworkElement MenuTreeView { get; }
		bool IsModal { get; }
		TraceEventTypes TraceLevel { get; set; }
		IStatusUi StatusUi { get; set; }

		ViewModel.IRootMenuViewModel RootMenuViewModel { get; }
		ViewModel.ILayoutViewModelBase LayoutViewModel { get; }

		IAsyncResult BeginClose(bool uiCancelled, AsyncCallback callback, object asyncState);
		void EndClose(IAsyncResult asyncResult);

        event UnhandledExceptionEventHandler UnhandledException;
	}
}
