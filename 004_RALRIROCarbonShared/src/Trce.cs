namespace RALRIRO.Carbon.Shared
{
    using System;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Diagnostic trace class.
    /// </summary>
    public static class Trce
    {
        /// <summary>
        /// The nesting depth is shared by the whole process and not locked, so calls from several
        /// threads at once will mix up the indentation.
        /// </summary>
        private static int level;

        /// <summary>
        /// Log a message.
        /// </summary>
        /// <param name="message">Log message string.</param>
        public static void Log(string message)
        {
            Trace.WriteLine(Pfx + message);
        }

        /// <summary>
        /// Log message followed by level increment.
        /// </summary>
        /// <param name="message">Log message string.</param>
        public static void In(string message = null)
        {
            // The level goes up before the message is written, so the entry line is already shown
            // indented.
            level++;
            if (message != null) Trace.WriteLine(Pfx + "► " + message);
        }

        /// <summary>
        /// Log message followed by level decrement.
        /// </summary>
        /// <param name="message">Log message string.</param>
        public static void Out(string message = null)
        {
            // The exit line is written at the inner depth, lining up with its entry line; every In
            // needs a matching Out.
            if (message != null) Trace.WriteLine(Pfx + "◄ " + message);
            level--;
        }

        /// <summary>
        /// Write a blank line.
        /// </summary>
        public static void Blank() => Trace.WriteLine("");

        /// <summary>
        /// Format prefixer string.
        /// </summary>
        private static string Pfx => DateTime.Now.ToString("HH:mm:ss.fff ") + string.Join("", Enumerable.Repeat("| ", level));
    }
}
