namespace Veltevik
{
	using System.Runtime.InteropServices;

	/// <summary>
	/// DMC Function library calls that DMCAPI makes through this class; it shadows the framework's
	/// internal Interop class inside this namespace.
	/// </summary>
	internal static class Interop
	{
		[DllImport(DMCAPI.DMCLibrary)]
		public static extern int DMCSetTimeout(int hDmc, int lTimeout);

		[DllImport(DMCAPI.DMCLibrary)]
		public static extern unsafe int DMCBinaryCommand(int hDmc, byte* pbCommand, uint ulCommandLength, sbyte* pchResponse, uint cbResponse);
	}
}
