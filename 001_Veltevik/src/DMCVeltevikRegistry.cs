/*
 * Converts controller registry records between native record buffers and managed objects, and
 * wraps the native calls that find, delete, select and edit controllers. GetControllerFromRegistry
 * scans the managed list from GetAllControllersFromRegistry for a serial number and reports a
 * 1-based index. DeleteController passes that same kind of index to the native delete call, and
 * SelectControllerDlg returns one. CreateRegObjectFromGalReg3 reads the controller type at byte
 * offset 20 of a native record and hands the pointer to the matching DMCReg subclass, which copies
 * the fields out. GetModelIndexFromId converts a model id enum value to the parallel model index
 * enum value.
 */
using System;
using System.Runtime.InteropServices;
using System.Net.Sockets;

namespace Veltevik
{
    public partial class DMCVeltevikRegistry
    {
        public object GetControllerFromRegistry(int nSerialNumber, ref int nRegIndex)
        {
            /// <summary>
            /// Retrieves registry information for a DMC controller, based on serial number
            /// </summary>
            /// <param name="nSerialNumber">
            /// Serial number of the requested controller
            /// </param>
            /// <param name="nRegIndex">
            /// Registry "index" of requested controller
            /// </param>
            /// <returns>
            /// Object containing the request registry information.
            /// </returns>

            object[] objArray;
            // The whole list is fetched again on each call; nothing is cached between lookups.
            objArray = this.GetAllControllersFromRegistry();

            // Cleared before the scan so that a caller sees 0 in nRegIndex whenever no entry
            // matches and null is returned.
            nRegIndex = 0;
            for (int nRegLoopIndex = 0; nRegLoopIndex < objArray.Length; nRegLoopIndex++)
            {
                // Each entry is treated as DMCRegBase so the serial number can be read from any
                // controller type. The first match in array order wins, so a later entry with the
                // same serial number is never reached.
                if ((objArray[nRegLoopIndex] as DMCRegBase).SerialNumber == nSerialNumber)
                {
                    // The registry index is 1-based while the array is 0-based: a match at array
                    // position 2 reports nRegIndex 3.
                    nRegIndex = nRegLoopIndex + 1;
                    return objArray[nRegLoopIndex];
                }
            }
            return null;
        }

        public void DeleteController(int nControllerIndex)
        {
            /// <summary>
            /// Removes a DMC controller from the registry
            /// </summary>
            /// <param name="nControllerIndex">
            /// Registry "index" of the controller to be deleted.
            /// </param>

            int nRetcode = RegistryInterop.DMCDeleteVeltevikRegistry((short)nControllerIndex);
            // The index is narrowed to short for the native call. A nonzero return code becomes a
            // DMCException carrying that code and the index, while zero returns silently.
            if (nRetcode != 0)
                throw new DMCException(nRetcode, nControllerIndex, 0, DMCException.BuildParameterInfo("DeleteController--Could not delete Registry entry.", "nControllerNum", Convert.ToString(nControllerIndex)));
        }

        /// <summary>
        /// The native dialog's return value is passed through unchanged, after the parent handle is
        /// narrowed to a 32-bit integer with ToInt32.
        /// </summary>
        public int SelectControllerDlg(IntPtr hWnd)
        {
            /// <summary>
            /// Selects a DMC controller for use.
            /// </summary>
            /// <param name="hWnd">
            /// Window handle of the parent window.
            /// </param>
            /// <returns>
            /// 1-based registry "index" of the controller selected for use.
            /// </returns>
            return RegistryInterop.DMCSelectController(hWnd.ToInt32());
        }

        /// <summary>
        /// Passes the parent handle, narrowed with ToInt32, straight to the native registry editor.
        /// </summary>
        public void EditRegistryDlg(IntPtr hWnd)
        {
            /// <summary>
            /// Displays the controller registration dialog window.
            /// </summary>
            /// <param name="hWnd">
            /// Window handle of the parent (HWND)
            /// </param>
            /// <returns>
            /// Nothing (sub)
            /// </returns>
            RegistryInterop.DMCEditRegistry(hWnd.ToInt32());
        }

        /// <summary>
        /// Builds the managed object for one native record. The pointer must address a full record,
        /// because every subclass reads its fields at fixed offsets from it.
        /// </summary>
        private object CreateRegObjectFromGalReg3(IntPtr pgalReg3)
        {
            // Offset 20 holds the 16-bit controller type, the same field that DMCRegBase stores in
            // ControllerType, so the subclass chosen here matches the type it later reports.
            switch (Marshal.ReadInt16(pgalReg3, 20))
            {
                case (short)DMCProductType.ControllerTypeISABus:
                {
                    // Each subclass's SetMembersFromGalReg3 returns its own instance, so
                    // construction, filling and return happen in one expression.
                    return new DMCRegISA().SetMembersFromGalReg3(pgalReg3);
                }
                case (short)DMCProductType.ControllerTypeSerial:
                {
                    return new DMCRegSerial().SetMembersFromGalReg3(pgalReg3);
                }
                case (short)DMCProductType.ControllerTypePCIBus:
                {
                    return new DMCRegPCI().SetMembersFromGalReg3(pgalReg3);
                }
                case (short)DMCProductType.ControllerTypeUSB:
                {
                    return new DMCRegUSB().SetMembersFromGalReg3(pgalReg3);
                }
                case (short)DMCProductType.ControllerTypeEthernet:
                {
                    return new DMCRegEthernet().SetMembersFromGalReg3(pgalReg3);
                }
                // A type outside the five handled here raises a DMCException with
                // DMCError_Registry instead of returning null, unlike the not-found case of
                // GetControllerFromRegistry.
                default:
                {
                    throw new DMCException(DMCErrorCode.DMCError_Registry, 0, 0, "Controller type not found.");
                }
            }
        }

        /// <summary>
        /// An id with no case in the switch falls through and yields (DMCModelIndex)0 rather than
        /// an exception, so a caller gets 0 for any unlisted model.
        /// </summary>
        private DMCModelIndex GetModelIndexFromId(DMCModelId enumId)
        {
            /// <summary>
            /// Gets the enumerated ModelIndex information from the enumerated ModelId
            /// </summary>
            /// <param name="enumId">
            /// Enumerated DMCModelId value
            /// </param>
            /// <returns>
            /// Enumerated DMCModelIndex value
            /// </returns>
            switch (enumId)
            {
                // Each case maps a model id to the index for the same model number and returns
                // immediately, so the order of the cases does not matter.
                case DMCModelId.DMCModel_1200:
                {
                    return DMCModelIndex.DMCModelIndex_1200;
                }
                case DMCModelId.DMCModel_600:
                {
                    return DMCModelIndex.DMCModelIndex_600;
                }
                case DMCModelId.DMCModel_700:
                {
                    return DMCModelIndex.DMCModelIndex_700;
                }
                case DMCModelId.DMCModel_1000:
                {
                    return DMCModelIndex.DMCModelIndex_1000;
                }
                case DMCModelId.DMCModel_1600:
                {
                    return DMCModelIndex.DMCModelIndex_1600;
                }
                case DMCModelId.DMCModel_1300:
                {
                    return DMCModelIndex.DMCModelIndex_1300;
                }
                case DMCModelId.DMCModel_1410:
                {
                    return DMCModelIndex.DMCModelIndex_1410;
                }
                case DMCModelId.DMCModel_1411:
                {
                    return DMCModelIndex.DMCModelIndex_1411;
                }
                case DMCModelId.DMCModel_1412:
                {
                    return DMCModelIndex.DMCModelIndex_1412;
                }
                case DMCModelId.DMCModel_1413:
                {
                    return DMCModelIndex.DMCModelIndex_1413;
                }
                case DMCModelId.DMCModel_1414:
                {
                    return DMCModelIndex.DMCModelIndex_1414;
                }
                case DMCModelId.DMCModel_1415:
                {
                    return DMCModelIndex.DMCModelIndex_1415;
                }
                case DMCModelId.DMCModel_1416:
                {
                    return DMCModelIndex.DMCModelIndex_1416;
                }
                case DMCModelId.DMCModel_1417:
                {
                    return DMCModelIndex.DMCModelIndex_1417;
                }
                case DMCModelId.DMCModel_1500:
                {
                    return DMCModelIndex.DMCModelIndex_1500;
                }
                case DMCModelId.DMCModel_1700:
                {
                    return DMCModelIndex.DMCModelIndex_1700;
                }
                case DMCModelId.DMCModel_1800:
                {
                    return DMCModelIndex.DMCModelIndex_1800;
                }
                case DMCModelId.DMCModel_1802:
                {
                    return DMCModelIndex.DMCModelIndex_1802;
                }
                case DMCModelId.DMCModel_1806:
                {
                    return DMCModelIndex.DMCModelIndex_1806;
                }
                case DMCModelId.DMCModel_2000:
                {
                    return DMCModelIndex.DMCModelIndex_2000;
                }
                case DMCModelId.DMCModel_2200:
                {
                    return DMCModelIndex.DMCModelIndex_2200;
                }
                case DMCModelId.DMCModel_2100:
                {
                    return DMCModelIndex.DMCModelIndex_2100;
                }
                case DMCModelId.DMCModel_2102:
                {
                    return DMCModelIndex.DMCModelIndex_2102;
                }
                case DMCModelId.DMCModel_4000:
                {
                    return DMCModelIndex.DMCModelIndex_4000;
                }
            }
            // Unknown model
            return (DMCModelIndex)0;
        }
    }
}
