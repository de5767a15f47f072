/*
 * Window showing WPF content with optional OK/Apply/Cancel buttons, without continuation.
 */
using System.Windows;

namespace Fdi.Ui
{
    public interface IEddWindow : IEddWindowBase, IStatusUi
    {
        void Show(FrameworkElement content, bool showOkApplyCancel);
    }
}
