/*
 * Writes one line to the console in a chosen color, then puts the previous foreground color back
 * so later output keeps its own color.
 */
using System;

namespace Oblatix.ManicTime.Shared
{
    public enum Options
    {
        Console
    }

    public static class ConsoleWriter
    {
        public static void WriteLine(string text, ConsoleColor color)
        {
            var previous = Console.ForegroundColor;
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ForegroundColor = previous;
        }
    }
}
