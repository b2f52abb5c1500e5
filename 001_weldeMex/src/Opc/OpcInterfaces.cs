/*
 * Declares the COM interop layer for OPC data-access servers: interfaces imported by their
 * interface IDs, enums, managed descriptions of items, sequential layouts of structures exchanged
 * in unmanaged memory, and helpers for HRESULT checks and VARIANT cleanup. Methods marked
 * PreserveSig return the HRESULT as an int for the caller to test with HRESULTS; the others throw
 * a COMException on a failure HRESULT. Array results come back as IntPtr to unmanaged arrays, read
 * with Marshal and, for VARIANT arrays, stepped through with DUMMY_VARIANT.ConstSize.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace weldeMex.Opc
{
	/// <summary>Изменение данных</summary>
	/// <param name="sender">Отправитель</param>
	/// <param name="e">Аргументы</param>
	public delegate void DataChangeEventHandler(object sender, DataChangeEventArgs e);

	[ComImport]
	[ComVisible(true)]
	[Guid("0002E000-0000-0000-C000-000000000046")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IEnumGUID
	{
		/// <summary>
		/// Next writes up to celt GUIDs into a caller-provided buffer at rgelt and reports how many
		/// it fetched.
		/// </summary>
		void Next([In] int celt, [In] IntPtr rgelt, out int pceltFetched);

		void Skip([In] int celt);

		void Reset();

		void Clone([MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("39c13a71-011e-11d0-9675-0020afd8adb3")]
	[ComVisible(true)]
	public interface IOPCAsyncIO2
	{
		/// <summary>
		/// The read is asynchronous: its completion arrives through IOPCDataCallback, carrying the
		/// transaction id given here.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Read(
			[In] int dwCount,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
			[In] int dwTransactionID,
			out int pdwCancelID,
			out IntPtr ppErrors);

		/// <summary>
		/// SizeParamIndex 0 ties the lengths of both arrays to dwCount.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Write(
			[In] int dwCount,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] object[] pItemValues,
			[In] int dwTransactionID,
			out int pdwCancelID,
			out IntPtr ppErrors);

		void Refresh2(
			[In, MarshalAs(UnmanagedType.U4)] OPCDATASOURCE dwSource,
			[In] int dwTransactionID,
			out int pdwCancelID);

		void Cancel2([In] int dwCancelID);

		void SetEnable([In, MarshalAs(UnmanagedType.Bool)] bool bEnable);

		void GetEnable([MarshalAs(UnmanagedType.Bool)] out bool pbEnable);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[ComVisible(true)]
	[Guid("39c13a70-011e-11d0-9675-0020afd8adb3")]
	public interface IOPCDataCallback
	{
		/// <summary>
		/// Implemented on the client side; each IntPtr points to an unmanaged array of dwCount
		/// entries: client handles, VARIANT values, qualities, FILETIME stamps and HRESULT errors.
		/// </summary>
		void OnDataChange(
			[In] int dwTransid,
			[In] int hGroup,
			[In] int hrMasterquality,
			[In] int hrMastererror,
			[In] int dwCount,
			[In] IntPtr phClientItems,
			[In] IntPtr pvValues,
			[In] IntPtr pwQualities,
			[In] IntPtr pftTimeStamps,
			[In] IntPtr ppErrors);

		void OnReadComplete(
			[In] int dwTransid,
			[In] int hGroup,
			[In] int hrMasterquality,
			[In] int hrMastererror,
			[In] int dwCount,
			[In] IntPtr phClientItems,
			[In] IntPtr pvValues,
			[In] IntPtr pwQualities,
			[In] IntPtr pftTimeStamps,
			[In] IntPtr ppErrors);

		void OnWriteComplete(
			[In] int dwTransid,
			[In] int hGroup,
			[In] int hrMastererr,
			[In] int dwCount,
			[In] IntPtr pClienthandles,
			[In] IntPtr ppErrors);

		void OnCancelComplete([In] int dwTransid, [In] int hGroup);
	}

	[ComImport]
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("39c13a50-011e-11d0-9675-0020afd8adb3")]
	public interface IOPCGroupStateMgt
	{
		void GetState(
			out int pUpdateRate,
			[MarshalAs(UnmanagedType.Bool)] out bool pActive,
			[MarshalAs(UnmanagedType.LPWStr)] out string ppName,
			out int pTimeBias,
			out float pPercentDeadband,
			out int pLCID,
			out int phClientGroup,
			out int phServerGroup);

		/// <summary>
		/// Each array with SizeConst 1 marshals as a pointer to one value, so passing null sends a
		/// null pointer for that setting.
		/// </summary>
		void SetState(
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pRequestedUpdateRate,
			out int pRevisedUpdateRate,
			[In, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.Bool, SizeConst = 1)] bool[] pActive,
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pTimeBias,
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] float[] pPercentDeadband,
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pLCID,
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] phClientGroup);

		void SetName([In, MarshalAs(UnmanagedType.LPWStr)] string szName);

		void CloneGroup(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szName,
			[In] ref Guid riid,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);
	}

	/// <summary>Завершение работы OPC-сервера</summary>
	public delegate void ShutdownRequestEventHandler(object sender, ShutdownRequestEventArgs e);

	public class DataChangeEventArgs : EventArgs
	{
		/// <summary>
		/// The fields mirror OnDataChange's arguments, with the per-item arrays turned into
		/// itemStates.
		/// </summary>
		public int transactionID;
		public int groupHandleClient;
		public int masterQuality;
		public int masterError;
		public OPCItemState[] itemStates;
	}

	public class ShutdownRequestEventArgs : EventArgs
	{
		public string shutdownReason;

		public ShutdownRequestEventArgs(string reason)
		{
			shutdownReason = reason;
		}
	}

	public enum OPCDATASOURCE
	{
		/// <summary>
		/// These enums start at 1 and reach the server as raw numbers through U4 marshalling, so
		/// their values must not be renumbered.
		/// </summary>
		OPC_DS_CACHE = 1,
		OPC_DS_DEVICE
	}

	public enum OPCBROWSETYPE
	{
		OPC_BRANCH = 1,
		OPC_LEAF,
		OPC_FLAT
	}

	public enum OPCBROWSEDIRECTION
	{
		OPC_BROWSE_UP = 1,
		OPC_BROWSE_DOWN,
		OPC_BROWSE_TO
	}

	public enum OPCACCESSRIGHTS
	{
		OPC_READABLE = 1,
		OPC_WRITEABLE = 2
	}

	public class HRESULTS
	{
		/// <summary>
		/// The sign bit marks failure, so any negative code failed and zero or any positive code,
		/// such as S_FALSE, succeeded.
		/// </summary>
		public static bool Failed(int hresultcode) { return hresultcode < 0; }

		public static bool Succeeded(int hresultcode) { return hresultcode >= 0; }
	}

	/// <summary>Размер VARIANT в массивах значений сервера и его очистка</summary>
	public class DUMMY_VARIANT
	{
		/// <summary>
		/// A VARIANT takes 16 bytes in a 32-bit process and 24 in a 64-bit one, which is the stride
		/// between VARIANTs in an unmanaged array.
		/// </summary>
		public static readonly int ConstSize = IntPtr.Size == 8 ? 24 : 16;

		// Без oleaut32 (Mono вне Windows) освобождается только строка BSTR, других значений OPC-серверы здесь не дают
		public static int VariantClear(IntPtr addrofvariant)
		{
			// On Windows the oleaut32 VariantClear does the work and its HRESULT is returned.
			if (Environment.OSVersion.Platform != PlatformID.Unix)
				return OleVariantClear(addrofvariant);
			// The vt tag is the first Int16 of a VARIANT and the value field starts at offset 8 in
			// both layouts, so the BSTR pointer is read there.
			if (Marshal.ReadInt16(addrofvariant) == (short)VarEnum.VT_BSTR)
				Marshal.FreeBSTR(Marshal.ReadIntPtr(addrofvariant, 8));
			// Marking the VARIANT VT_EMPTY keeps a second clear from freeing the same string
			// again; 0 is returned as S_OK.
			Marshal.WriteInt16(addrofvariant, (short)VarEnum.VT_EMPTY);
			return 0;
		}

		[DllImport("oleaut32.dll", EntryPoint = "VariantClear")]
		static extern int OleVariantClear(IntPtr addrofvariant);
	}

	/// <summary>Описание добавляемого в группу элемента</summary>
	public class OPCItemDef
	{
		/// <summary>
		/// Managed form of an item definition; OPCITEMDEFintern holds the same fields in the layout
		/// the server reads.
		/// </summary>
		public string AccessPath = "";
		public string ItemID;
		public bool Active;
		public int HandleClient;
		public VarEnum RequestedDataType;
		public byte[] Blob;

		public OPCItemDef(string id, bool active, int hclient, VarEnum vt)
		{
			ItemID = id;
			Active = active;
			HandleClient = hclient;
			RequestedDataType = vt;
		}
	}

	/// <summary>Результат добавления элемента в группу</summary>
	public class OPCItemResult
	{
		public int Error;
		public int HandleServer;
		public VarEnum CanonicalDataType;
		public OPCACCESSRIGHTS AccessRights;
		public byte[] Blob;
	}

	/// <summary>Состояние элемента: значение, качество, метка времени (FILETIME)</summary>
	public class OPCItemState
	{
		public int Error;
		public int HandleClient;
		public object DataValue;
		/// <summary>
		/// Quality is the 16-bit OPC quality word; TimeStamp holds raw FILETIME ticks, which
		/// DateTime.FromFileTime converts.
		/// </summary>
		public short Quality;
		public long TimeStamp;
	}

	/// <summary>OPCITEMDEF в памяти сервера</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	internal class OPCITEMDEFintern
	{
		/// <summary>
		/// The sequential field order must match OPCITEMDEF exactly; the strings marshal as
		/// pointers to Unicode text, and blob size and pointer travel as a pair.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string szAccessPath;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string szItemID;
		[MarshalAs(UnmanagedType.Bool)]
		public bool bActive;
		public int hClient;
		public int dwBlobSize;
		public IntPtr pBlob;
		public short vtRequestedDataType;
		public short wReserved;
	}

	/// <summary>OPCITEMRESULT в памяти сервера</summary>
	[StructLayout(LayoutKind.Sequential)]
	internal class OPCITEMRESULTintern
	{
		/// <summary>
		/// Layout of OPCITEMRESULT: server handle, the canonical VARTYPE as Int16 plus a reserved
		/// Int16, access rights, then blob size and pointer.
		/// </summary>
		public int hServer;
		public short vtCanonicalDataType;
		public short wReserved;
		public int dwAccessRights;
		public int dwBlobSize;
		public IntPtr pBlob;
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("39c13a4d-011e-11d0-9675-0020afd8adb3")]
	[ComVisible(true)]
	public interface IOPCServer
	{
		/// <summary>
		/// pTimeBias and pPercentDeadband are one-element arrays, so null sends a null pointer; the
		/// group's server handle and revised rate come back through out parameters.
		/// </summary>
		void AddGroup(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szName,
			[In, MarshalAs(UnmanagedType.Bool)] bool bActive,
			[In] int dwRequestedUpdateRate,
			[In] int hClientGroup,
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] int[] pTimeBias,
			[In, MarshalAs(UnmanagedType.LPArray, SizeConst = 1)] float[] pPercentDeadband,
			[In] int dwLCID,
			out int phServerGroup,
			out int pRevisedUpdateRate,
			[In] ref Guid riid,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

		void GetErrorString(
			[In] int dwError,
			[In] int dwLocale,
			[MarshalAs(UnmanagedType.LPWStr)] out string ppString);

		void GetGroupByName(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szName,
			[In] ref Guid riid,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppUnk);

		/// <summary>
		/// ppServerStatus points to an unmanaged status structure that the caller reads with
		/// Marshal.
		/// </summary>
		void GetStatus(out IntPtr ppServerStatus);

		void RemoveGroup([In] int hServerGroup, [In, MarshalAs(UnmanagedType.Bool)] bool bForce);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("39c13a4f-011e-11d0-9675-0020afd8adb3")]
	[ComVisible(true)]
	public interface IOPCBrowseServerAddressSpace
	{
		void QueryOrganization(out int pNameSpaceType);

		void ChangeBrowsePosition(
			[In, MarshalAs(UnmanagedType.U4)] OPCBROWSEDIRECTION dwBrowseDirection,
			[In, MarshalAs(UnmanagedType.LPWStr)] string szString);

		void BrowseOPCItemIDs(
			[In, MarshalAs(UnmanagedType.U4)] OPCBROWSETYPE dwBrowseFilterType,
			[In, MarshalAs(UnmanagedType.LPWStr)] string szFilterCriteria,
			[In, MarshalAs(UnmanagedType.U2)] short vtDataTypeFilter,
			[In, MarshalAs(UnmanagedType.U4)] OPCACCESSRIGHTS dwAccessRightsFilter,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppIEnumString);

		void GetItemID(
			[In, MarshalAs(UnmanagedType.LPWStr)] string szItemDataID,
			[MarshalAs(UnmanagedType.LPWStr)] out string szItemID);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("39c13a54-011e-11d0-9675-0020afd8adb3")]
	[ComVisible(true)]
	public interface IOPCItemMgt
	{
		/// <summary>
		/// pItemArray points to an unmanaged array of dwCount OPCITEMDEFintern records; results
		/// return as unmanaged arrays of OPCITEMRESULTintern and of per-item HRESULTs.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int AddItems(
			[In] int dwCount,
			[In] IntPtr pItemArray,
			out IntPtr ppAddResults,
			out IntPtr ppErrors);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int ValidateItems(
			[In] int dwCount,
			[In] IntPtr pItemArray,
			[In, MarshalAs(UnmanagedType.Bool)] bool bBlobUpdate,
			out IntPtr ppValidationResults,
			out IntPtr ppErrors);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int RemoveItems(
			[In] int dwCount,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
			out IntPtr ppErrors);

		[MethodImpl(MethodImplOptions.PreserveSig)]
		int SetActiveState(
			[In] int dwCount,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
			[In, MarshalAs(UnmanagedType.Bool)] bool bActive,
			out IntPtr ppErrors);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("39c13a52-011e-11d0-9675-0020afd8adb3")]
	[ComVisible(true)]
	public interface IOPCSyncIO
	{
		/// <summary>
		/// ppItemValues and ppErrors each point to dwCount per-item entries in unmanaged memory.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Read(
			[In, MarshalAs(UnmanagedType.U4)] OPCDATASOURCE dwSource,
			[In] int dwCount,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 1)] int[] phServer,
			out IntPtr ppItemValues,
			out IntPtr ppErrors);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("13486d50-4821-11d2-a494-3cb306c10000")]
	[ComVisible(true)]
	public interface IOPCServerList
	{
		/// <summary>
		/// The enumerator comes back as IUnknown and can be cast to IEnumGUID to walk the class
		/// IDs.
		/// </summary>
		void EnumClassesOfCategories(
			[In] int cImplemented,
			[In] ref Guid rgcatidImpl,
			[In] int cRequired,
			[In] ref Guid rgcatidReq,
			[MarshalAs(UnmanagedType.IUnknown)] out object ppenumClsid);

		void GetClassDetails(
			[In] ref Guid clsid,
			[MarshalAs(UnmanagedType.LPWStr)] out string ppszProgID,
			[MarshalAs(UnmanagedType.LPWStr)] out string ppszUserType);
	}

	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	[Guid("f31dfde1-07b6-11d2-b2d8-0060083ba1fb")]
	[ComVisible(true)]
	public interface IOPCShutdown
	{
		/// <summary>
		/// The server calls this on the client's sink when it is shutting down;
		/// ShutdownRequestEventArgs carries such a reason string.
		/// </summary>
		void ShutdownRequest([In, MarshalAs(UnmanagedType.LPWStr)] string szReason);
	}
}
