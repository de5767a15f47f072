/*
 * Event data for the end of renderer initialization; Exception is null on success.
 */
using System;

namespace Fdi.Ui.Presentation
{
    internal class InitializationCompletedEventArgs : EventArgs
    {
        internal Exception Exception { get; private set; }

        internal InitializationCompletedEventArgs(Exception exception)
        {
            Exception = exception;
        }
    }
}
