/*
 * Opens a named OperationTimer scope with its context; disposing the result ends it.
 */
using System;

namespace Oblatix.ManicTime.Shared.ApplicationLogging
{
    public static class ApplicationLog
    {
        public static IDisposable BeginOperation(string name, object context) => OperationTimer.Start(name, context);
    }
}
