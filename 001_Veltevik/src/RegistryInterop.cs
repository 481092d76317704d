namespace Veltevik
{
	using System;
	using System.Runtime.InteropServices;

	/// <summary>
	/// The DMC Function library's registry calls.
	/// </summary>
	internal static class RegistryInterop
	{
		/// <summary>
		/// Bytes of one registry record, as DMCRegBase and its derived classes read it.
		/// </summary>
		public const int REGISTRY_RECORD_SIZE = 148;

		[DllImport(DMCAPI.DMCLibrary)]
		public static extern int DMCDeleteVeltevikRegistry(short sController);

		/// <summary>
		/// The library's controller selection dialog; returns the 1-based registry number chosen.
		/// </summary>
		[DllImport(DMCAPI.DMCLibrary)]
		public static extern int DMCSelectController(int hWnd);

		[DllImport(DMCAPI.DMCLibrary)]
		public static extern void DMCEditRegistry(int hWnd);

		/// <summary>
		/// Fills up to pusCount records at pRecords and sets pusCount to the number filled; with
		/// pRecords zero it only counts them.
		/// </summary>
		[DllImport(DMCAPI.DMCLibrary)]
		public static extern int DMCEnumVeltevikRegistry(ref ushort pusCount, IntPtr pRecords);
	}
}
