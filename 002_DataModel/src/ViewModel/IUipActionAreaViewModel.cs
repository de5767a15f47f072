/*
 * Action area of a UIP window: content for the OK, Apply, Cancel and Help buttons, click commands
 * for standard and application-specific actions plus a separate OK command, both action sets with
 * events raised when each set changes, and the current culture.
 */
using System.Globalization;
using System.Windows.Input;
using uFDI.Infrastructure.Dtm.Ui;

namespace Fdi.Ui.ViewModel
{
    public interface IUipActionAreaViewModel
    {
        ICommand AppSpecificActionClickCommand { get; }

        event AppSpecificActionItemEventHandler AppSpecificActionItemSetChanged;

        IApplicationSpecificActions ApplicationSpecificActions { get; }

        object ApplyButtonContent { get; }

        object CancelButtonContent { get; }

        CultureInfo CurrentCulture { get; }

        object HelpButtonContent { get; }

        object OkButtonContent { get; }

        ICommand StandardActionClickCommand { get; }

        event StandardActionItemEventHandler StandardActionItemSetChanged;

        ICommand StandardActionOkClickCommand { get; }

        IStandardActions StandardActions { get; }
    }
}
