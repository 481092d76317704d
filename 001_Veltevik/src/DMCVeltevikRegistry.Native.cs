/*
 * Reads the controller registry by calling the native enumerator twice. The first call passes a
 * null buffer only to learn the entry count. The second fills an unmanaged buffer of fixed-size
 * records, and each record is handed to CreateRegObjectFromGalReg3.
 */
using System;
using System.Runtime.InteropServices;

namespace Veltevik
{
    public partial class DMCVeltevikRegistry
    {
        /// <summary>
        /// Every registry entry, in registry order, as the DMCReg class of its controller type.
        /// </summary>
        public object[] GetAllControllersFromRegistry()
        {
            ushort nCount = 0;
            int nRetcode = RegistryInterop.DMCEnumVeltevikRegistry(ref nCount, IntPtr.Zero);
            if (nRetcode != 0)
                throw new DMCException(nRetcode, 0, 0, "GetAllControllersFromRegistry--Could not read the registry.");

            // At least one record is allocated, so a registry with no entries still gets a valid
            // buffer for the second call.
            IntPtr pRecords = Marshal.AllocHGlobal(RegistryInterop.REGISTRY_RECORD_SIZE * Math.Max((int)nCount, 1));
            try
            {
                nRetcode = RegistryInterop.DMCEnumVeltevikRegistry(ref nCount, pRecords);
                if (nRetcode != 0)
                    throw new DMCException(nRetcode, 0, 0, "GetAllControllersFromRegistry--Could not read the registry.");

                object[] objArray = new object[nCount];
                for (int i = 0; i < nCount; i++)
                    objArray[i] = CreateRegObjectFromGalReg3(IntPtr.Add(pRecords, i * RegistryInterop.REGISTRY_RECORD_SIZE));
                return objArray;
            }
            finally
            {
                // The buffer is freed in finally, so it is released whether the second call throws
                // or succeeds.
                Marshal.FreeHGlobal(pRecords);
            }
        }
    }
}
