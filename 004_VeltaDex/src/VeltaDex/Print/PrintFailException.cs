using System;

namespace VeltaDex.Print
{
    /// <summary>
    /// A print that cannot go on.
    /// </summary>
    public class PrintFailException : Exception
    {
        public PrintFailException(string message) : base(message) { }
    }
}
