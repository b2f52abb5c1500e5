 /*
  * Wraps one OPC Data Access server reached through COM: it lists the servers registered on a
  * machine, connects by ProgID, browses the address space into a flat item list, puts those items
  * in one group, and delivers values either through the group's data-change callback or through
  * synchronous reads. The intended order is Connect, Browse (which fills Items and makes each
  * client handle a list index), CreateItems, then StartMonitor or ReadItemsSync/ReadOldItems.
  * Disconnect tears down the group, then the shutdown subscription, then the server. Callbacks and
  * synchronous reads both write into Items through SetItemsState and raise DataChange. The
  * unsuccess counter rotates Connect through machines after three consecutive failures, and on
  * Unix the server list and server object come from OpcServerStub.OpcStub instead of COM
  * activation.
  */
 using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace weldeMex.Opc
{
	/// <summary>
	/// The instance itself is handed to the server's connection points as the IOPCDataCallback and
	/// IOPCShutdown sink. Dispose and the finalizer both end in Disconnect.
	/// </summary>
	public class ksOpcServer : IDisposable, IOPCDataCallback, IOPCShutdown
	{
		public ksOpcServer(int id)
		{
            ID = id;
            // The group's client handle is the instance id, so ID comes back as hGroup in
            // callbacks and as groupHandleClient in synchronous-read events.
            _groupClientHandle = id;
		}

		~ksOpcServer()
		{
			Disconnect();
		}

		public void Dispose()
		{
			Disconnect();
		}

		/// <summary>
		/// Only reflects whether a server interface is held, not whether the remote server still
		/// answers.
		/// </summary>
		public bool IsConnected {	get { return _server != null; } }
        /// <summary>
        /// The cookie becomes non-zero in StartMonitor's Advise and is reset to zero in
        /// StopMonitor.
        /// </summary>
        public bool IsMonitoring { get { return group_callbackcookie != 0; } }

        /// <summary>
        /// Holds the requested rate until a group exists; afterwards the setter stores the rate the
        /// server returns.
        /// </summary>
        int _updateRate = 3000;

        public int UpdateRate
        {
            get { return _updateRate; }
            set
            {
                _updateRate = value;
                if (_group != null)
                {
                    int pTimeBias = 0, pUpdateRate = 0, pLCID = 0, pClntHandle = 0, pSrvHandle = 0;
                    float pPercentDeadband = 0f;
                    bool pActive = false;
                    string pName = null;
                    // The current state is read first so that SetState can pass every other
                    // setting back unchanged and alter only the rate.
                    _group.GetState(
                        out pUpdateRate, out pActive, out pName, out pTimeBias, out pPercentDeadband, out pLCID, out pClntHandle, out pSrvHandle);
                    // The server's revised rate is written back into _updateRate, so the getter
                    // can return a different value from the one just assigned if the server
                    // adjusts it.
                    _group.SetState(new int[] { _updateRate }, out _updateRate, new bool[] { pActive }, new int[] { pTimeBias }, new float[] { pPercentDeadband }, new int[] { pLCID }, new int[] { pClntHandle });
                }
            }
        }
        /// <summary>
        /// Passed to OpcItem.SetState on every update from callbacks and synchronous reads.
        /// </summary>
        public int TimeSpan { get; set; } // объявляем переменную - время после которого объявляем данные устаревшими, мсек

        #region Events

		public event DataChangeEventHandler DataChange;
        public event ShutdownRequestEventHandler ShutdownRequested;
        
        public event EventHandler OnPreConnect; //вызывается перед подключением
        public event EventHandler OnConnect; //вызывается после подключением
        public event EventHandler OnDisconnect; //вызывается после отключения
        public event EventHandler OnStartMonitor; //вызывается после начала мониторинга
        public event EventHandler OnStopMonitor; //вызывается после окончания мониторинга
        public event EventHandler OnGroupAdd; //вызывается после добавления группы
        public event EventHandler OnGroupRemove; //вызывается после удаления группы
        public event EventHandler OnItemsAdd; //вызывается после добавления списка параметров
        #endregion

        public string ProgID;
        public string ServerName;
        public Guid ClsID;
        public Branch Branch { get; private set; }
        public int CancelAsyncID;
        public object Tag;
        public int ID;
        public List<OpcItem> Items;
        public Dictionary<string, OpcItem> SortedItems;

        /// <summary>
        /// Host names tried in turn by GetNextMachineName once unsuccess reaches three.
        /// </summary>
        public string[] machines;
        public string MachineName;
        /// <summary>
        /// Counts consecutive failed connects or reads; successful reads, callbacks and connects
        /// reset it.
        /// </summary>
        public int unsuccess;

		public static ksOpcServer[] EnumOpcServers(string machineName)
		{
			// Category passed to EnumClassesOfCategories so that only classes registered in it are
			// listed.
			const string OpcServerCatId = "63D5F432-CFE4-11d1-B2C8-0060083BA1FB";
			Guid opcServerCatId = new Guid(OpcServerCatId);

			string listId = "13486D51-4821-11D2-A494-3CB306C10000";
			Guid clsid = new Guid(listId);
			// The server-list object is created on machineName from its CLSID.
			object serverList = noCom ? OpcServerStub.OpcStub.ServerList() : Activator.CreateInstance(Type.GetTypeFromCLSID(clsid, machineName));

			IOPCServerList iopcServerList = (IOPCServerList)serverList;
			if (iopcServerList == null)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004004));

			object enumGuid;
			// One implemented category is given; the required-category count is 0, so the second
			// GUID argument does not filter anything.
			iopcServerList.EnumClassesOfCategories(1, ref opcServerCatId, 0, ref opcServerCatId, out enumGuid);

			if (enumGuid == null)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004004));
			IEnumGUID iEnumGUID = (IEnumGUID)enumGuid;
			if (iEnumGUID == null)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004004));

			// A single Next call fetches at most 300 CLSIDs into a 4800-byte buffer (300 × 16), so
			// any servers beyond that are not returned.
			int count = 300;
			IntPtr rgelt = Marshal.AllocCoTaskMem(count * 16); //sizeof(Guid)
			int pceltFetched = 0;
			iEnumGUID.Next(count, rgelt, out pceltFetched);
			if (pceltFetched < 1)
			{
				Marshal.FreeCoTaskMem(rgelt);
				// No servers gives null, not an empty array.
				return null;
			}

			ksOpcServer[] opcServer = new ksOpcServer[pceltFetched];
			byte[] csCode = new byte[16];
			long ptr = (long)rgelt;
			for (int i = 0; i < pceltFetched; i++)
			{
                // Each server's ID is its position in the returned array.
                opcServer[i] = new ksOpcServer(i);
				// Copies the 16 raw bytes of one GUID; ptr then advances by 16 to the next entry.
				Marshal.Copy((IntPtr)ptr, csCode, 0, 16);
				opcServer[i].ClsID = new Guid(csCode);

				// ProgID filled here is what Connect later uses to create the server.
				iopcServerList.GetClassDetails(ref opcServer[i].ClsID, out opcServer[i].ProgID, out opcServer[i].ServerName);
				ptr += 16;
			}


			Marshal.FreeCoTaskMem(rgelt);
			iEnumGUID = null;
			// Releases the enumerator and the server-list object so their COM references are not
			// held after return.
			if (enumGuid != null && Marshal.IsComObject(enumGuid))
			{
				Marshal.ReleaseComObject(enumGuid);
				enumGuid = null;
			}
			iopcServerList = null;
			if (serverList != null && Marshal.IsComObject(serverList))
			{
				Marshal.ReleaseComObject(serverList);
				serverList = null;
			}

			return opcServer;
		}


		public void Connect()
		{
            if (OnPreConnect != null)
                OnPreConnect(this, EventArgs.Empty);
            // Example: with machines {"A","B"}, MachineName "A" and three failures so far, this
            // call switches to "B" and clears the counter before trying.
            if (unsuccess >= 3)
            {
                MachineName = GetNextMachineName();
                unsuccess = 0;

            }
			// The ProgID is resolved on MachineName; a null name resolves it on the local machine.
			Type t = noCom ? typeof(object) : Type.GetTypeFromProgID(ProgID, MachineName);
			if (t == null)
            {
                // Each failure is counted before throwing, so three failed calls make the fourth
                // call move to the next machine.
                unsuccess++;
				Marshal.ThrowExceptionForHR(unchecked((int)0xC0040011));
            }
            _serverObj = noCom ? OpcServerStub.OpcStub.Connect(ProgID) : Activator.CreateInstance(t);

			_server = _serverObj as IOPCServer;

			if (_server == null)
			{
                unsuccess++;
                Marshal.ThrowExceptionForHR(unchecked((int)0x80040200));
			}
            // Reached only when an IOPCServer was obtained.
            unsuccess = 0;
            if (OnConnect != null)
                OnConnect(this, EventArgs.Empty);
		}

		public void Disconnect()
		{
			// The group goes first, then the shutdown subscription, and only then the server they
			// belong to.
			if (_groupServerHandle != 0)
				RemoveGroup();

			if (shutdowncpoint != null)
				UnadviseShutdown();

			_server = null;
			if (_serverObj != null)
			{
				try
				{
					Marshal.ReleaseComObject(_serverObj);
                    // OnDisconnect is raised only when the release returns without throwing;
                    // exceptions from its handlers are swallowed.
                    if (OnDisconnect != null)
                        OnDisconnect(this, EventArgs.Empty);
				}
				catch
				{
				}
				finally
				{
					_serverObj = null;
				}
			}
		}

		public void Browse()
		{
			Branch = new Branch();
			IOPCBrowseServerAddressSpace pBrowseServerSpace = (IOPCBrowseServerAddressSpace)_server;
			if (pBrowseServerSpace == null)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004002));
			try
			{
				// Moves to the root before Branch.Browse walks the tree.
				pBrowseServerSpace.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_TO, ""); // BY DESIGN
				Branch.Browse(pBrowseServerSpace);
			}
			finally
			{
				pBrowseServerSpace = null;
			}
			// Items is rebuilt on every Browse, so handles from an earlier browse no longer match.
			Items = new List<OpcItem>();
			Branch.GetItems(Items);

			SortedItems = new Dictionary<string, OpcItem>(Items.Count);
			int handleClient = 0;
			foreach (OpcItem item in Items)
			{
				// The client handle is the item's index in Items; SetItemsState relies on this to
				// find the item again.
				item.handleClient = handleClient++;
				// A repeated ItemID makes Dictionary.Add throw and stops the browse midway.
				SortedItems.Add(item.ItemID, item);
			}
		}

		public void CreateItems(ICollection<OpcItem> items, int updateRate)
		{
			// groupID is incremented first, so the groups are named Group1, Group2 and so on;
			// _group is replaced by the new group.
			_group = CreateGroup("Group" + (++groupID).ToString(), updateRate);
			if (_group == null)
				throw new Exception("Ошибка при создании OPC группы");

            // Replaces the revised rate that AddGroup wrote into _updateRate during CreateGroup.
            _updateRate = updateRate;

			OPCItemDef[] defs = CreateItemDefinitions(items);

			OPCItemResult[] ipr;
			AddItems(defs, out ipr);
			if (ipr == null)
				throw new Exception("Ошибка при создании списка OPC переменных");

			// Results arrive in the same order as the definitions, which CreateItemDefinitions
			// builds by enumerating this same collection.
			int index = 0;
			foreach (OpcItem item in items)
			{
				// The first failing item aborts; items before it already hold their server
				// handles.
				if (ipr[index].Error != 0)
					throw new Exception(string.Format("Ошибка при добавлении в группу элемента '{0}'", defs[index]));

				item.handleServer = ipr[index].HandleServer;
				index++;
			}
		}

		public void SetActiveState(OpcItem[] items, bool state)
		{
			// Server handles are the ones CreateItems stored.
			int[] handlesServer = new int[items.Length];
			for (int i = 0; i < items.Length; i++)
				handlesServer[i] = items[i].handleServer;

			int count = handlesServer.Length;

			IntPtr ppErrors;
			IOPCItemMgt pIOPCItemMgt = _group as IOPCItemMgt;
			int result;
			try
			{
				// The returned error array is allocated by the server and freed below after
				// copying.
				result = pIOPCItemMgt.SetActiveState(count, handlesServer, state, out ppErrors);
				if (HRESULTS.Failed(result))
					Marshal.ThrowExceptionForHR(result);
			}
			finally
			{
				pIOPCItemMgt = null;
			}
			int[] ppErrs = new int[count];
			Marshal.Copy(ppErrors, ppErrs, 0, count);
			Marshal.FreeCoTaskMem(ppErrors);

			// Only items whose own error is 0 change their active flag; the rest keep their old
			// value.
			for (int i = 0; i < items.Length; i++)
				if (ppErrs[i] == 0)
					items[i].active = state;
		}

		public bool ContainsActiveItems()
		{
			// Needs Items from Browse.
			foreach (OpcItem item in Items)
				if (item.active)
					return true;
			return false;
		}

        
        
		#region Group members

		public void RemoveGroup()
		{
            try
            {
                // The data callback's connection point belongs to the group, so monitoring is
                // stopped before the group is released.
                StopMonitor();
            }
            catch
            {
                // do nothing
            }

            if (_group != null)
            {
                try
                {
                    Marshal.ReleaseComObject(_group);
                }
                catch
                {
                    // do nothing
                }
                finally
                {
                    _group = null;
                }

            }
			try
			{
				// The group is removed by server handle without forcing; any failure is ignored.
				_server.RemoveGroup(_groupServerHandle, false);
                if (OnGroupRemove != null)
                    OnGroupRemove(this, EventArgs.Empty);
			}
			catch
			{
			}
			finally
			{
				// Zeroed in all cases, so Disconnect does not try to remove the group again.
				_groupServerHandle = 0;
			}
		}


		public void ReadItemsSync()
		{
			// Only active items are read; with none active, Read is still called with an empty
			// array.
			List<int> hSrv = new List<int>();
			foreach (OpcItem item in Items)
				if (item.active)
					hSrv.Add(item.handleServer);
			Read(hSrv.ToArray());
		}

		#endregion

		#region Monitor members

		public void StartMonitor(int transactionID)
		{
			Type myType = typeof(IOPCDataCallback);
			Guid guid = myType.GUID;

			System.Runtime.InteropServices.ComTypes.IConnectionPointContainer iConnectionPointContainer = _group as System.Runtime.InteropServices.ComTypes.IConnectionPointContainer;

			try
			{
				// Looks up the group's connection point for IOPCDataCallback.
				iConnectionPointContainer.FindConnectionPoint(ref guid, out group_callbackcpoint);
			}
			finally
			{
				iConnectionPointContainer = null;
			}

			// After this the group calls OnDataChange on this instance, and the non-zero cookie
			// makes IsMonitoring true.
			group_callbackcpoint.Advise(this, out group_callbackcookie);

			_async = _group as IOPCAsyncIO2;
			if (_async == null)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004002));

			try
			{
				// Asks for a refresh of the group from the device; the values come back through
				// OnDataChange tagged with transactionID, and CancelAsyncID is kept for
				// StopMonitor.
				_async.Refresh2(OPCDATASOURCE.OPC_DS_DEVICE, transactionID, out CancelAsyncID);
                if (OnStartMonitor != null)
                    OnStartMonitor(this, EventArgs.Empty);

			}
			finally
			{
				// The async interface is held only for the duration of this call.
				_async = null;
			}
		}

		public void StopMonitor()
		{
			// The whole teardown, including Unadvise and OnStopMonitor, runs only when
			// StartMonitor's Refresh2 left a non-zero CancelAsyncID.
			if (CancelAsyncID != 0)
			{
				_async = _group as IOPCAsyncIO2;
				if (_async != null)
				{
					try
					{
						_async.Cancel2(CancelAsyncID);
					}
					catch
					{
					}
					finally
					{
						_async = null;
						// Cleared even when Cancel2 throws.
						CancelAsyncID = 0;
					}
				}

				if (group_callbackcpoint != null)
				{
					try
					{
						group_callbackcpoint.Unadvise(group_callbackcookie);
					}
					catch
					{
					}
					finally
					{
						// Cleared even when Unadvise fails, so IsMonitoring reports false
						// afterwards.
						group_callbackcookie = 0;
						try
						{
							Marshal.ReleaseComObject(group_callbackcpoint);
						}
						catch
						{
						}
						group_callbackcpoint = null;
					}
				}
                if (OnStopMonitor != null)
                    OnStopMonitor(this, EventArgs.Empty);

			}
		}

        //период устаревания чтения данных
        public void ReadOldItems(TimeSpan span)
        {
            // Example: with a span of 10 seconds, active items whose last time is more than 10
            // seconds ago are re-read.
            DateTime time = DateTime.Now - span;
            List<OpcItem> agingItems = new List<OpcItem>();
            foreach (OpcItem item in Items)
            {
                if (item.active && item.time < time)
                {
                    agingItems.Add(item);
                }
            }
            // No read is made when nothing is stale.
            if (agingItems.Count > 0) { 
                int[] hSrv = new int[agingItems.Count];
                for (int i = 0; i < agingItems.Count; i++)
                {
                    hSrv[i] = agingItems[i].handleServer;
                }
                Read(hSrv);
            }
        }

		void IOPCDataCallback.OnDataChange(
			int dwTransid, int hGroup, int hrMasterquality, int hrMastererror,
			int dwCount, IntPtr phClientItems, IntPtr pvValues, IntPtr pwQualities,
			IntPtr pftTimeStamps, IntPtr ppErrors)
		{
			// Empty notifications raise no event and leave unsuccess unchanged.
			if (dwCount == 0)
				return;

			int itemCount = dwCount;
			// Each array is walked with its own pointer: 4 bytes per client handle and per error,
			// one VARIANT per value, 2 bytes per quality and 8 bytes per timestamp.
			long pphandleSrv = (long)phClientItems; // указатель на массив клиентских хэндлов
			long ppvVAlues = (long)pvValues; // указатель на массив значений
			long ppwQualities = (long)pwQualities; // указатель на массив качеств
			long ppftTimeStamps = (long)pftTimeStamps; // указатель на массив значений меток времени
			long ppErrs = (long)ppErrors; // указатель на массив значений ошибок

			DataChangeEventArgs args = new DataChangeEventArgs();
			args.transactionID = dwTransid;
			args.groupHandleClient = hGroup;
			args.masterQuality = hrMasterquality;
			args.masterError = hrMastererror;
			args.itemStates = new OPCItemState[itemCount];

			for (int i = 0; i < itemCount; i++)
			{
				// массив ошибок
				args.itemStates[i] = new OPCItemState();
				// The error is read first because value, quality and timestamp are read only for
				// successful items.
				args.itemStates[i].Error = Marshal.ReadInt32((IntPtr)ppErrs);
				ppErrs += 4;
				// массив клиентских хэндлов
				args.itemStates[i].HandleClient = Marshal.ReadInt32((IntPtr)pphandleSrv);
				pphandleSrv += 4;
				// массив значений
				if (HRESULTS.Succeeded(args.itemStates[i].Error))
				{
					short varType = Marshal.ReadInt16((IntPtr)ppvVAlues); // запрошенный тип переменной
					// For a VT_ERROR variant, the code stored at offset 8 of the VARIANT replaces
					// the item's error.
					if (varType == (short)VarEnum.VT_ERROR) // 10 (0x0000000A) Error code, a 32-bit unsigned integer, scale determined by OPC server
						args.itemStates[i].Error = Marshal.ReadInt32((IntPtr)ppvVAlues + 8); // а здесь будет записан true error code
					args.itemStates[i].DataValue = Marshal.GetObjectForNativeVariant((IntPtr)ppvVAlues);
					// массив качеств
					args.itemStates[i].Quality = Marshal.ReadInt16((IntPtr)ppwQualities);
					// массив меток времени
					args.itemStates[i].TimeStamp = Marshal.ReadInt64((IntPtr)ppftTimeStamps);
				}
				// All pointers advance for failed items too, so every array stays aligned on the
				// same index.
				ppvVAlues += DUMMY_VARIANT.ConstSize;
				ppwQualities += 2;
				ppftTimeStamps += 8;
			}

			// 			опционально - чтение и запись напрямую в OpcItems
			SetItemsState(args.itemStates);
            // A callback counts as contact with the server and clears the failure count.
            unsuccess = 0;
			// сообщаем подписчикам об изменениях
			if (DataChange != null)
				DataChange(this, args);
		}

		/// <summary>
		/// Asynchronous read, write and cancel completions are received but ignored.
		/// </summary>
		void IOPCDataCallback.OnReadComplete(
			int dwTransid, int hGroup, int hrMasterquality, int hrMastererror,
			int dwCount, IntPtr phClientItems, IntPtr pvValues, IntPtr pwQualities,
			IntPtr pftTimeStamps, IntPtr ppErrors)
		{ }
		void IOPCDataCallback.OnWriteComplete(int dwTransid, int hGroup, int hrMastererr, int dwCount, IntPtr pClienthandles, IntPtr ppErrors)
		{ }
		void IOPCDataCallback.OnCancelComplete(int dwTransid, int hGroup)
		{ }

		void IOPCShutdown.ShutdownRequest(string shutdownReason)
		{
			// Only forwards the reason to subscribers; disconnecting is left to them.
			ShutdownRequestEventArgs args = new ShutdownRequestEventArgs(shutdownReason);
			if (ShutdownRequested != null)
				ShutdownRequested(this, args);
		}


		public void AdviseShutdown()
		{
			Type myType = typeof(IOPCShutdown);
			Guid guid = myType.GUID;
			// Finds the server's connection point for IOPCShutdown and subscribes this instance to
			// it.
			System.Runtime.InteropServices.ComTypes.IConnectionPointContainer iConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)_server;
			try
			{
				iConnectionPointContainer.FindConnectionPoint(ref guid, out shutdowncpoint);
			}
			finally
			{
				iConnectionPointContainer = null;
			}

			// Without a connection point the cookie stays 0 and no shutdown requests arrive.
			if (shutdowncpoint == null)
				return;
			shutdowncpoint.Advise(this, out shutdowncookie);
		}

		public void UnadviseShutdown()
		{
			// Unadvise only runs with a live cookie, but the connection point is always released
			// and cleared.
			if (shutdowncookie != 0)
			{
				try
				{
					shutdowncpoint.Unadvise(shutdowncookie);
				}
				catch
				{ }
				shutdowncookie = 0;
			}
			try
			{
				Marshal.ReleaseComObject(shutdowncpoint);
			}
			catch
			{ }
			shutdowncpoint = null;
		}
		#endregion

		#region Helper members
		private OPCItemDef[] CreateItemDefinitions(ICollection<OpcItem> items)
		{
			List<OPCItemDef> defs = new List<OPCItemDef>();
			foreach (OpcItem item in items)
				defs.Add(new OPCItemDef(item.ItemID, item.active, item.handleClient, VarEnum.VT_EMPTY));
			return defs.ToArray();
		}

		private IOPCGroupStateMgt CreateGroup(string name, int updateRate)
		{
            // Interface requested from AddGroup for the new group.
            const string strID = "39c13a50-011e-11d0-9675-0020afd8adb3"; //IOPCGroupStateMgt
			Guid interfaceID = new Guid(strID);

			object grp = null;

			// The group is created active, with no time bias or deadband and LCID 0; its server
			// handle and revised rate are written straight into the fields.
			_server.AddGroup(name, true, updateRate, _groupClientHandle, null, null, 0, out _groupServerHandle, out _updateRate, ref interfaceID, out grp);
            if (OnGroupAdd != null)
                OnGroupAdd(this, EventArgs.Empty);

			IOPCGroupStateMgt _grpStaMgt = grp as IOPCGroupStateMgt;
			grp = null;
			return _grpStaMgt;
		}

		private bool AddItems(OPCItemDef[] arrDef, out OPCItemResult[] arrRes)
		{
			// RCW workaround

			Type defType = typeof(OPCITEMDEFintern);
			// Native sizes of the definition and result structs, used to step through the
			// unmanaged arrays.
			int defSize = Marshal.SizeOf(defType);
			Type resultType = typeof(OPCITEMRESULTintern);
			int resSize = Marshal.SizeOf(resultType);

			arrRes = null;
			bool hasBlob = false;
			int count = arrDef.Length;

			// All definitions are marshalled into one CoTaskMem block of count structs.
			IntPtr pDef = Marshal.AllocCoTaskMem(count * defSize);
			long ptr = (long)pDef;

			OPCITEMDEFintern item = new OPCITEMDEFintern();
			item.wReserved = 0; // reserved, must be zero

			foreach (OPCItemDef def in arrDef)
			{

				item.szAccessPath = def.AccessPath;
				item.szItemID = def.ItemID;
				item.bActive = def.Active;
				item.hClient = def.HandleClient;
				item.vtRequestedDataType = (short)def.RequestedDataType;
				item.dwBlobSize = 0;
				// Blob fields are reset on every pass because the same struct is reused for each
				// definition.
				item.pBlob = IntPtr.Zero;

				if (def.Blob != null)
				{
					item.dwBlobSize = def.Blob.Length;
					if (item.dwBlobSize > 0)
					{
						hasBlob = true;
						item.pBlob = Marshal.AllocCoTaskMem(item.dwBlobSize);
						Marshal.Copy(def.Blob, 0, item.pBlob, item.dwBlobSize);
					}
				}
				// fDeleteOld is false because the block is freshly allocated and holds nothing
				// yet.
				Marshal.StructureToPtr(item, (IntPtr)ptr, false);
				ptr += defSize;
			}

			IntPtr pErr, pRes;
			IOPCItemMgt pIOPCItemMgt = _group as IOPCItemMgt;
			int result;

			try
			{
				result = pIOPCItemMgt.AddItems(count, pDef, out pRes, out pErr);
				if (HRESULTS.Failed(result))
					Marshal.ThrowExceptionForHR(result);
                if (OnItemsAdd != null)
                    OnItemsAdd(this, EventArgs.Empty);
			}
			finally
			{
				pIOPCItemMgt = null;
			}

			// After the call, each marshalled definition's strings are freed with
			// DestroyStructure, and any blob memory allocated above is freed first.
			ptr = (long)pDef;
			if (hasBlob)
				for (int i = 0; i < count; i++)
				{
					IntPtr pBlob = (IntPtr)Marshal.ReadInt32((IntPtr)(ptr + 20)); // dwBlobSize=4*4 + vt=2 + padding=2 +  4(size_t) = 20 octets - just store as IntPtr
					if (pBlob != IntPtr.Zero) 
						Marshal.FreeCoTaskMem(pBlob);
					Marshal.DestroyStructure((IntPtr)ptr, defType);
					ptr += defSize;
				}
			else
				for (int i = 0; i < count; i++)
				{
					Marshal.DestroyStructure((IntPtr)ptr, defType);
					ptr += defSize;
				}

			Marshal.FreeCoTaskMem(pDef);

			long pp = (long)pRes;
			long pr = (long)pErr;

			// Both result arrays are required; a missing one throws before anything is read.
			if (pp == 0 || pr == 0)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004004));

			arrRes = new OPCItemResult[count];

			for (int i = 0; i < count; i++)
			{
				arrRes[i] = new OPCItemResult();
				arrRes[i].Error = Marshal.ReadInt32((IntPtr)pr);
				// Native OPCITEMRESULT layout read here: server handle at 0, canonical type at 4,
				// access rights at 8, blob size at 12 and blob pointer at 16.
				if (!HRESULTS.Failed(arrRes[i].Error))
				{
					arrRes[i].HandleServer = Marshal.ReadInt32((IntPtr)pp);
					arrRes[i].CanonicalDataType = (VarEnum)Marshal.ReadInt16((IntPtr)(pp + 4));
					arrRes[i].AccessRights = (OPCACCESSRIGHTS)Marshal.ReadInt32((IntPtr)(pp + 8));

					IntPtr pBlob = (IntPtr)Marshal.ReadInt32((IntPtr)(pp + 16));
					if (pBlob != IntPtr.Zero)
					{
						int size = Marshal.ReadInt32((IntPtr)(pp + 12));
						if (size > 0)
						{
							arrRes[i].Blob = new byte[size];
							Marshal.Copy(pBlob, arrRes[i].Blob, 0, size);
						}
						// Blob memory returned by the server is freed even when its size is 0.
						Marshal.FreeCoTaskMem(pBlob);
					}
				}
				// Results advance by the native struct size, errors by 4 bytes per HRESULT.
				pp += resSize;
				pr += 4;

			}

			Marshal.FreeCoTaskMem(pErr);
			Marshal.FreeCoTaskMem(pRes);

			// True only when the HRESULT is exactly 0; any other success code gives false while
			// arrRes is still filled, and CreateItems checks each item's error.
			return result == 0;


		}

		private void SetItemsState(OPCItemState[] arrStates)
		{
			// Each HandleClient is used as an index into Items; a handle outside the list throws
			// ArgumentOutOfRangeException.
			for (int i = 0; i < arrStates.Length; i++)
				Items[arrStates[i].HandleClient].SetState(arrStates[i], TimeSpan);
		}

		private void Read(int[] handles)
		{
            // Counted before the read and cleared only after a non-null result, so an exception
            // leaves the count raised for Connect's three-failure rule.
            unsuccess++;
			OPCItemState[] ar = ReadGroup(handles);
			if (ar == null)
				throw new Exception("Ошибка при синхронном чтении данных");
            unsuccess = 0;
			SetItemsState(ar);

			if (DataChange != null)
			{
				// Synchronous reads raise the same event as callbacks, with transactionID and
				// master quality and error left at their defaults.
				DataChangeEventArgs e = new DataChangeEventArgs();
				e.groupHandleClient = _groupClientHandle;
				e.itemStates = ar;
				DataChange(this, e);
			}

		}

		private OPCItemState[] ReadGroup(int[] handlesSrv)
		{
			OPCItemState[] ar = null;
			int count = handlesSrv.Length;

			IntPtr pE, pP;
			IOPCSyncIO pSyncIO = _group as IOPCSyncIO;
			// Reads from the device rather than the server's cache.
			int result = pSyncIO.Read(OPCDATASOURCE.OPC_DS_DEVICE, count, handlesSrv, out pP, out pE);
			pSyncIO = null;
			if (HRESULTS.Failed(result))
				Marshal.ThrowExceptionForHR(result);

			long pdErrt = (long)pE;
			long pIST = (long)pP;

			// Both server-allocated arrays are required before any item state is read.
			if (pdErrt == 0 || pIST == 0)
				Marshal.ThrowExceptionForHR(unchecked((int)0x80004004));

			ar = new OPCItemState[count];

			for (int i = 0; i < count; i++)
			{
				ar[i] = new OPCItemState();
				// The error array advances 4 bytes per item, separately from the item-state
				// pointer.
				ar[i].Error = Marshal.ReadInt32((IntPtr)pdErrt);
				pdErrt += 4;
				ar[i].HandleClient = Marshal.ReadInt32((IntPtr)pIST);
				if (HRESULTS.Succeeded(ar[i].Error))
				{
					short varType = Marshal.ReadInt16((IntPtr)(pIST + 16)); // запрошенный тип переменной
					// For a VT_ERROR variant, the code stored 8 bytes into the VARIANT replaces
					// the item's error.
					if (varType == (short)VarEnum.VT_ERROR) // 10 (0x0000000A) Error code, a 32-bit unsigned integer, scale determined by OPC server
						ar[i].Error = Marshal.ReadInt32((IntPtr)(pIST + 24)); // а здесь будет записан true error code

					ar[i].TimeStamp = Marshal.ReadInt64((IntPtr)(pIST + 4));
					ar[i].Quality = Marshal.ReadInt16((IntPtr)(pIST + 12));
					ar[i].DataValue = Marshal.GetObjectForNativeVariant((IntPtr)(pIST + 16));
					// Clears a Variant by freeing any resources. This function does not free the memory for the Variant itself.
					DUMMY_VARIANT.VariantClear((IntPtr)(pIST + 16));
				}
				else
				{
					// Failed items keep a null value and default quality and timestamp.
					ar[i].DataValue = null;
				}
				// Each native item state is 16 bytes and a VARIANT: the client handle at 0, the
				// timestamp at 4, the quality at 12 and the VARIANT at 16 (32 bytes in all in a 32-bit process).
				pIST += 16 + DUMMY_VARIANT.ConstSize;
			}

			// Both arrays belong to the caller once Read returns, so they are freed here after
			// copying.
			Marshal.FreeCoTaskMem(pP);
			Marshal.FreeCoTaskMem(pE);

			return ar;
		}

		#endregion

        #region Fields
        // Без COM (Mono вне Windows) серверы OPC этой машины изображает заменитель stubs/OpcServerStub
        private static readonly bool noCom = Environment.OSVersion.Platform == PlatformID.Unix;
        /// <summary>
        /// Increments in CreateItems to give each new group a distinct name.
        /// </summary>
        private int groupID = 0;
        private object _serverObj = null;
        private IOPCServer _server = null;
        private IOPCGroupStateMgt _group = null;
        private IOPCAsyncIO2 _async = null;
        /// <summary>
        /// Zero means no group; Disconnect uses this to decide whether to call RemoveGroup.
        /// </summary>
        private int _groupServerHandle;
        private int _groupClientHandle;
        /// <summary>
        /// Connection point of the group's data callback, held between StartMonitor and
        /// StopMonitor.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint group_callbackcpoint;
        private int group_callbackcookie = 0;
        /// <summary>
        /// Connection point of the server's shutdown notifications, held between AdviseShutdown and
        /// UnadviseShutdown.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint shutdowncpoint;
        private int shutdowncookie = 0;
        #endregion

        private string GetNextMachineName()
        {
            if (machines!= null && machines.Length > 0)
            {
                if (MachineName == null || MachineName == "")
                {
                    return machines[0];
                }
                else
                {
                    for (int i = 0; i<machines.Length; i++)
                    {
                        if (machines[i] == MachineName)
                        {
                            if (i == machines.Length - 1)
                            {
                                return machines[0];
                            }
                            else
                            {
                                return machines[i+1];
                            }

                        }
                    }
                }
            }
            //Try to connect to current machine
            return "127.0.0.1";
        }
    }
}
