/*
 * Declares two generic event delegate shapes and extension methods that raise an event only when
 * it has subscribers.
 */
using System;

namespace VeltaDex.Global
{
    public delegate void GenericEventHandler<T>(object sender, T e);

    public delegate void GenericEventHandler<TSender, TArgs>(TSender sender, TArgs e);

    /// <summary>
    /// Raises an event only when it has handlers.
    /// </summary>
    public static class EventExtensions
    {
        /// <summary>
        /// The null check runs on the handler passed in as an argument, so a subscriber removed
        /// concurrently after the call starts cannot turn this into a null invocation.
        /// </summary>
        public static void Fire(this EventHandler handler, object sender)
        {
            if (handler != null)
                handler(sender, EventArgs.Empty);
        }

        public static void Fire<T>(this GenericEventHandler<T> handler, object sender, T e)
        {
            if (handler != null)
                handler(sender, e);
        }
    }
}
