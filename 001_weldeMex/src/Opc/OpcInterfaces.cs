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
		[MethodImpl(MethodImplOptions.PreserveSig)]
		int Read(
			[In] int dwCount,
			[In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 0)] int[] phServer,
			[In] int dwTransactionID,
			out int pdwCancelID,
			out IntPtr ppErrors);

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
}
