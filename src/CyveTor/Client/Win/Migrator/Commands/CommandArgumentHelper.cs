/*
 * Tests whether a command-line argument starts with a key, ignoring case. If it does and the value
 * passes a check, it hands the value to a setter and returns true when the argument was consumed.
 */
using System;

namespace CyveTor.Client.Win.Migrator.Commands
{
    public static class CommandArgumentHelper
    {
        public static bool TryParse(string arg, string value, string key, Func<string, bool> set)
        {
            // The function is used as the validator, and the setter does nothing, so the function
            // must store the value itself.
            return TryParse(arg, value, key, set, x => { });
        }

        public static bool TryParse(string arg, string value, string key, Func<string, bool> isValid, Action<string> set)
        {
            if (!arg.StartsWith(key, StringComparison.OrdinalIgnoreCase))
                return false;

            if (!isValid(value))
                return false;

            set(value);
            return true;
        }
    }
}
