using System;

namespace VeltaDex.Motion
{
    /// <summary>
    /// A motion controller command or move that failed.
    /// </summary>
    public class DMCMotionException : Exception
    {
        public DMCMotionException(string message) : base(message) { }
    }
}
