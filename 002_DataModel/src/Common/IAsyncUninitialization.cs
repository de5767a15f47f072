/*
 * Asynchronous uninitialization contract whose completion is reported to a continuation taking an
 * Exception.
 */
using System;


namespace Fdi.Ui.Common
{
    internal interface IAsyncUninitialization
    {
        void Uninitialize(Action<Exception> continuation);
    }
}
