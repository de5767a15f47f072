/*
 * Shared window members: the edit context in use and a Cancelled event.
 */
using System;

namespace Fdi.Ui
{
	public interface IEddWindowBase : IDeviceWindowBase, IStatusUi
	{
		IEditContext EditContext { get; }
		event EventHandler<EventArgs> Cancelled;
    }
}
