namespace Veltevik
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// Unmanaged buffers for the native calls.
	/// </summary>
	internal static unsafe class cs2cpp
	{
		public static void* allocateBytes(uint size)
		{
			return (void*)Marshal.AllocHGlobal((int)size);
		}

		/// <summary>
		/// A buffer of size bytes holding an empty null-terminated string.
		/// </summary>
		public static void* allocateString(int size)
		{
			byte* s = (byte*)Marshal.AllocHGlobal(size);
			s[0] = 0;
			return s;
		}

		public static void freeString(sbyte* s)
		{
			Marshal.FreeHGlobal((IntPtr)s);
		}
	}
}
