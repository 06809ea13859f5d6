using System;

namespace Shared.ValidatableTypes
{
    public static class Ensure
    {
        /// <summary>
        /// Builds the exceptions that callers throw.
        /// </summary>
        public static class Exception
        {
            public static InvalidOperationException InvalidOperation(string message) => new InvalidOperationException(message);
        }
    }
}
