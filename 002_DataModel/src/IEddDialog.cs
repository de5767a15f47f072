/*
 * Dialog showing WPF content, optionally with OK/Apply/Cancel, then a continuation.
 */
using System;
using System.Windows;

namespace Fdi.Ui
{
	public interface IEddDialog : IEddWindowBase, IStatusUi
	{
		void ShowDialog(FrameworkElement content, bool showOkApplyCancel, Action continuation);
	}
}
