using System;

namespace VeltaDex.Ink
{
    /// <summary>
    /// Raised when a fill or a purge has run its time.
    /// </summary>
    public class InkRunDoneEventArgs : EventArgs
    {
    }

    public delegate void FillDoneDelegate<T>(object sender, T e);

    public delegate void PurgeDoneDelegate<T>(object sender, T e);
}
