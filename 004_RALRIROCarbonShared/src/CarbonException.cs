namespace RALRIRO.Carbon.Shared
{
    using System;

    /// <summary>
    /// An error raised by Carbon code, with a number that says which check failed.
    /// </summary>
    public sealed class CarbonException : Exception
    {
        /// <summary>
        /// Initialise the exception.
        /// </summary>
        /// <param name="code">Error number.</param>
        /// <param name="message">Message.</param>
        public CarbonException(int code, string message) : base(message)
        {
            Code = code;
        }

        /// <summary>
        /// Error number.
        /// </summary>
        public int Code { get; }
    }
}
