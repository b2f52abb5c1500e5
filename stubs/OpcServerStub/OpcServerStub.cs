// STAND-IN: OpcServerStub plays the OPC DA 2.0 servers of this machine where the runtime has no COM
// (Mono on Linux). An OPC DA server is a device program that weldeMex reaches through COM; here
// ksOpcServer asks OpcStub.ServerList() for the servers of the machine and OpcStub.Connect(progID) for
// a server, instead of COM activation. Two servers, "OpcServerStub.Furnace.1" and "OpcServerStub.Boiler.1",
// each offer a small address space of branches and tags of several types (Double, Single, Boolean, String,
// Int32, Int16) whose values are functions of time (ValueAt). They do what the OPC calls of weldeMex ask:
// IOPCServerList (+IEnumGUID), IOPCServer, IOPCBrowseServerAddressSpace, and on a group IOPCGroupStateMgt,
// IOPCItemMgt, IOPCSyncIO, IOPCAsyncIO2.Refresh2/Cancel2 and the IOPCDataCallback connection point: every
// update period the changed values of the active items go to the client's OnDataChange in CoTaskMem arrays.
// The OPC interfaces are declared in weldeMex (weldeMex.Opc), which references this project, so the objects
// are handed out as transparent proxies (ComObject) that take a cast to any interface one of whose methods
// the object has, and call the object's public method of the same name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;

namespace OpcServerStub
{
	public static class OpcStub
	{
		static readonly Node[] servers =
		{
			new Node("OpcServerStub.Furnace.1", "Имитатор печи", new Guid("6b3f2a10-51c4-4e0e-9a51-0d7c1a000001"),
				new Node("Furnace",
					new Node("Temperature", t => Math.Round(800 + 50 * Math.Sin(t / 20), 1)),
					new Node("Power", t => (float)Math.Round(40 + 10 * Math.Cos(t / 15), 2)),
					new Node("Running", t => (long)(t / 10) % 2 == 0),
					new Node("Mode", t => new[] { "Нагрев", "Выдержка", "Охлаждение" }[(long)(t / 15) % 3]),
					new Node("Counters",
						new Node("Cycles", t => (int)(t / 2)),
						new Node("Door", t => (short)(t / 30))))),
			new Node("OpcServerStub.Boiler.1", "Имитатор котла", new Guid("6b3f2a10-51c4-4e0e-9a51-0d7c1a000002"),
				new Node("Boiler",
					new Node("Pressure", t => Math.Round(1.5 + 0.2 * Math.Sin(t / 7), 3)),
					new Node("Level", t => 50 + (int)(10 * Math.Sin(t / 12))),
					new Node("Pump", t => (long)(t / 8) % 2 == 1))),
		};

		/// <summary>The OPC server list (OpcEnum) of this machine: IOPCServerList</summary>
		public static object ServerList() { return ComObject.Wrap(new ServerList(servers)); }

		/// <summary>A connection to the server with this ProgID (IOPCServer), or null when there is none</summary>
		public static object Connect(string progID)
		{
			Node root = servers.FirstOrDefault(s => s.name == progID);
			return root == null ? null : ComObject.Wrap(new Server(root));
		}

		/// <summary>The value of a tag (ItemID of either server) at a moment</summary>
		public static object ValueAt(string itemID, DateTime time)
		{
			return servers.Select(s => s.Find(itemID)).First(n => n != null).value((time.ToUniversalTime() - DateTime.Today.ToUniversalTime()).TotalSeconds);
		}
	}

	/// <summary>A branch or a tag (value != null) of the address space; a root is a server</summary>
	class Node
	{
		public string name, itemID, userType;
		public Guid clsid;
		public Node parent;
		public Func<double, object> value;
		public List<Node> children = new List<Node>();

		public Node(string name, params Node[] children)
		{
			this.name = itemID = name;
			foreach (Node c in children) { c.parent = this; this.children.Add(c); }
		}
		public Node(string progID, string userType, Guid clsid, params Node[] children) : this(progID, children)
		{
			this.userType = userType;
			this.clsid = clsid;
			SetIDs(this, "");
		}
		public Node(string name, Func<double, object> value) { this.name = name; this.value = value; }

		static void SetIDs(Node n, string prefix)
		{
			foreach (Node c in n.children) { c.itemID = prefix + c.name; SetIDs(c, c.itemID + "."); }
		}

		public Node Find(string itemID)
		{
			if (this.itemID == itemID && value != null) return this;
			return children.Select(c => c.Find(itemID)).FirstOrDefault(n => n != null);
		}

		public IEnumerable<Node> Leaves()
		{
			return value != null ? new[] { this } : children.SelectMany(c => c.Leaves());
		}
	}

	/// <summary>A transparent proxy that stands for a COM object: see the top of the file</summary>
	class ComObject : RealProxy, IRemotingTypeInfo
	{
		readonly object target;

		ComObject(object target) : base(typeof(MarshalByRefObject)) { this.target = target; }

		public static object Wrap(object target) { return new ComObject(target).GetTransparentProxy(); }

		public string TypeName { get { return target.GetType().FullName; } set { } }

		public bool CanCastTo(Type type, object o)
		{
			return type.IsInstanceOfType(target) || type.GetMethods().Any(m => target.GetType().GetMethod(m.Name) != null);
		}

		public override IMessage Invoke(IMessage msg)
		{
			IMethodCallMessage call = (IMethodCallMessage)msg;
			object[] args = call.Args.Select(a => a is Enum ? Convert.ToInt32(a) : a).ToArray();
			MethodInfo method = target.GetType().GetMethods().First(m => m.Name == call.MethodName && m.GetParameters().Length == args.Length);
			try
			{
				return new ReturnMessage(method.Invoke(target, args), args, args.Length, call.LogicalCallContext, call);
			}
			catch (TargetInvocationException e)
			{
				return new ReturnMessage(e.InnerException, call);
			}
		}
	}

	/// <summary>IOPCServerList with the enumerator of class ids it gives (IEnumGUID)</summary>
	class ServerList
	{
		readonly Node[] servers;
		int next;

		public ServerList(Node[] servers) { this.servers = servers; }

		public void EnumClassesOfCategories(int cImplemented, ref Guid rgcatidImpl, int cRequired, ref Guid rgcatidReq, out object ppenumClsid)
		{
			ppenumClsid = ComObject.Wrap(new ServerList(servers));
		}

		public void GetClassDetails(ref Guid clsid, out string ppszProgID, out string ppszUserType)
		{
			Guid id = clsid;
			Node s = servers.First(n => n.clsid == id);
			ppszProgID = s.name;
			ppszUserType = s.userType;
		}

		public void Next(int celt, IntPtr rgelt, out int pceltFetched)
		{
			for (pceltFetched = 0; pceltFetched < celt && next < servers.Length; pceltFetched++)
				Marshal.Copy(servers[next++].clsid.ToByteArray(), 0, rgelt + 16 * pceltFetched, 16);
		}

		public void Reset() { next = 0; }
	}

	/// <summary>IOPCServer and IOPCBrowseServerAddressSpace of one server</summary>
	class Server
	{
		readonly Node root;
		Node position;
		readonly Dictionary<int, Group> groups = new Dictionary<int, Group>();

		public Server(Node root) { this.root = position = root; }

		public void AddGroup(string szName, bool bActive, int dwRequestedUpdateRate, int hClientGroup, int[] pTimeBias, float[] pPercentDeadband,
			int dwLCID, out int phServerGroup, out int pRevisedUpdateRate, ref Guid riid, out object ppUnk)
		{
			lock (groups)
			{
				phServerGroup = groups.Count + 1;
				Group group = new Group(root, szName, bActive, Math.Max(dwRequestedUpdateRate, 100), hClientGroup, phServerGroup);
				groups.Add(phServerGroup, group);
				pRevisedUpdateRate = group.rate;
				ppUnk = ComObject.Wrap(group);
			}
		}

		public void RemoveGroup(int hServerGroup, bool bForce)
		{
			lock (groups)
			{
				groups[hServerGroup].Dispose();
				groups.Remove(hServerGroup);
			}
		}

		public void QueryOrganization(out int pNameSpaceType) { pNameSpaceType = 1; } // OPC_NS_HIERARCHIAL

		public void ChangeBrowsePosition(int dwBrowseDirection, string szString)
		{
			switch (dwBrowseDirection)
			{
				case 1: position = position.parent ?? throw new COMException("", unchecked((int)0x80070057)); break; // UP
				case 2: position = position.children.First(c => c.name == szString && c.value == null); break;     // DOWN
				default: position = szString == "" ? root : Find(root, szString); break;                             // TO
			}
		}

		static Node Find(Node n, string itemID)
		{
			return n.itemID == itemID ? n : n.children.Select(c => Find(c, itemID)).FirstOrDefault(c => c != null);
		}

		public void BrowseOPCItemIDs(int dwBrowseFilterType, string szFilterCriteria, short vtDataTypeFilter, int dwAccessRightsFilter, out object ppIEnumString)
		{
			IEnumerable<string> names;
			switch (dwBrowseFilterType)
			{
				case 1: names = position.children.Where(c => c.value == null).Select(c => c.name); break; // OPC_BRANCH
				case 2: names = position.children.Where(c => c.value != null).Select(c => c.name); break; // OPC_LEAF
				default: names = position.Leaves().Select(c => c.itemID); break;                          // OPC_FLAT
			}
			ppIEnumString = new Strings(names.ToArray());
		}

		public void GetItemID(string szItemDataID, out string szItemID)
		{
			szItemID = position.children.First(c => c.name == szItemDataID).itemID;
		}
	}

	/// <summary>IEnumString of browse names</summary>
	class Strings : UCOMIEnumString
	{
		readonly string[] names;
		int next;

		public Strings(string[] names) { this.names = names; }

		public int Next(int celt, string[] rgelt, out int pceltFetched)
		{
			for (pceltFetched = 0; pceltFetched < celt && next < names.Length; pceltFetched++)
				rgelt[pceltFetched] = names[next++];
			return pceltFetched == celt ? 0 : 1; // S_OK : S_FALSE
		}

		public int Skip(int celt) { next += celt; return next <= names.Length ? 0 : 1; }

		public int Reset() { next = 0; return 0; }

		public void Clone(out UCOMIEnumString ppenum) { ppenum = new Strings(names) { next = next }; }
	}

	/// <summary>OPCITEMDEF</summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	class ItemDef
	{
		[MarshalAs(UnmanagedType.LPWStr)] public string szAccessPath;
		[MarshalAs(UnmanagedType.LPWStr)] public string szItemID;
		[MarshalAs(UnmanagedType.Bool)] public bool bActive;
		public int hClient;
		public int dwBlobSize;
		public IntPtr pBlob;
		public short vtRequestedDataType;
		public short wReserved;
	}

	/// <summary>OPCITEMRESULT</summary>
	[StructLayout(LayoutKind.Sequential)]
	class ItemResult
	{
		public int hServer;
		public short vtCanonicalDataType;
		public short wReserved;
		public int dwAccessRights;
		public int dwBlobSize;
		public IntPtr pBlob;
	}

	/// <summary>An OPC group: IOPCGroupStateMgt, IOPCItemMgt, IOPCSyncIO, IOPCAsyncIO2 and the data callback connection point</summary>
	class Group : IConnectionPointContainer, IConnectionPoint, IDisposable
	{
		class Item { public Node node; public int hClient; public bool active; public object sent; }

		const int VARIANT_SIZE_32 = 16, VARIANT_SIZE_64 = 24;
		static readonly int variantSize = IntPtr.Size == 8 ? VARIANT_SIZE_64 : VARIANT_SIZE_32;

		readonly Node root;
		readonly List<Item> items = new List<Item>(); // server handle = index + 1
		readonly Timer timer;
		readonly object sendLock = new object();
		string name;
		bool active;
		internal int rate;
		int hClientGroup, hServerGroup, cancelID;
		object sink;

		public Group(Node root, string name, bool active, int rate, int hClientGroup, int hServerGroup)
		{
			this.root = root;
			this.name = name;
			this.active = active;
			this.rate = rate;
			this.hClientGroup = hClientGroup;
			this.hServerGroup = hServerGroup;
			timer = new Timer(delegate { send(0, false); }, null, rate, rate);
		}

		public void Dispose() { timer.Dispose(); sink = null; }

		public void GetState(out int pUpdateRate, out bool pActive, out string ppName, out int pTimeBias, out float pPercentDeadband,
			out int pLCID, out int phClientGroup, out int phServerGroup)
		{
			pUpdateRate = rate; pActive = active; ppName = name; pTimeBias = 0; pPercentDeadband = 0; pLCID = 0;
			phClientGroup = hClientGroup; phServerGroup = hServerGroup;
		}

		public void SetState(int[] pRequestedUpdateRate, out int pRevisedUpdateRate, bool[] pActive, int[] pTimeBias, float[] pPercentDeadband,
			int[] pLCID, int[] phClientGroup)
		{
			if (pRequestedUpdateRate != null) { rate = Math.Max(pRequestedUpdateRate[0], 100); timer.Change(rate, rate); }
			if (pActive != null) active = pActive[0];
			if (phClientGroup != null) hClientGroup = phClientGroup[0];
			pRevisedUpdateRate = rate;
		}

		public void SetName(string szName) { name = szName; }

		public int AddItems(int dwCount, IntPtr pItemArray, out IntPtr ppAddResults, out IntPtr ppErrors)
		{
			int defSize = Marshal.SizeOf(typeof(ItemDef)), resSize = Marshal.SizeOf(typeof(ItemResult));
			ppAddResults = Marshal.AllocCoTaskMem(dwCount * resSize);
			ppErrors = Marshal.AllocCoTaskMem(dwCount * 4);
			int hr = 0;
			for (int i = 0; i < dwCount; i++)
			{
				ItemDef def = (ItemDef)Marshal.PtrToStructure(pItemArray + i * defSize, typeof(ItemDef));
				Node node = root.Find(def.szItemID);
				ItemResult res = new ItemResult();
				int error = unchecked((int)0xC0040007); // OPC_E_UNKNOWNITEMID
				if (node != null)
				{
					lock (items)
					{
						items.Add(new Item { node = node, hClient = def.hClient, active = def.bActive });
						res.hServer = items.Count;
					}
					IntPtr v = Marshal.AllocCoTaskMem(variantSize);
					Marshal.GetNativeVariantForObject(node.value(0), v);
					res.vtCanonicalDataType = Marshal.ReadInt16(v);
					Marshal.FreeCoTaskMem(v);
					res.dwAccessRights = 1; // OPC_READABLE
					error = 0;
				}
				else
					hr = 1; // S_FALSE
				Marshal.StructureToPtr(res, ppAddResults + i * resSize, false);
				Marshal.WriteInt32(ppErrors, i * 4, error);
			}
			return hr;
		}

		public int SetActiveState(int dwCount, int[] phServer, bool bActive, out IntPtr ppErrors)
		{
			ppErrors = Marshal.AllocCoTaskMem(dwCount * 4);
			lock (items)
				for (int i = 0; i < dwCount; i++)
				{
					items[phServer[i] - 1].active = bActive;
					items[phServer[i] - 1].sent = null;
					Marshal.WriteInt32(ppErrors, i * 4, 0);
				}
			return 0;
		}

		/// <summary>IOPCSyncIO.Read: an array of OPCITEMSTATE {hClient, FILETIME, quality, reserved, VARIANT}</summary>
		public int Read(int dwSource, int dwCount, int[] phServer, out IntPtr ppItemValues, out IntPtr ppErrors)
		{
			int size = 16 + variantSize;
			ppItemValues = Marshal.AllocCoTaskMem(dwCount * size);
			ppErrors = Marshal.AllocCoTaskMem(dwCount * 4);
			DateTime now = DateTime.Now;
			for (int i = 0; i < dwCount; i++)
			{
				Item item;
				lock (items) item = items[phServer[i] - 1];
				IntPtr p = ppItemValues + i * size;
				Marshal.WriteInt32(p, item.hClient);
				Marshal.WriteInt64(p, 4, now.ToFileTimeUtc());
				Marshal.WriteInt16(p, 12, 0xC0); // OPC_QUALITY_GOOD
				Marshal.WriteInt16(p, 14, 0);
				Marshal.GetNativeVariantForObject(OpcStub.ValueAt(item.node.itemID, now), p + 16);
				Marshal.WriteInt32(ppErrors, i * 4, 0);
			}
			return 0;
		}

		public void Refresh2(int dwSource, int dwTransactionID, out int pdwCancelID)
		{
			pdwCancelID = Interlocked.Increment(ref cancelID);
			ThreadPool.QueueUserWorkItem(delegate { send(dwTransactionID, true); });
		}

		public void Cancel2(int dwCancelID) { }

		/// <summary>Sends the active items (all of them, or those whose value changed) to IOPCDataCallback.OnDataChange</summary>
		void send(int transactionID, bool all)
		{
			lock (sendLock)
			{
				object callback = sink;
				if (callback == null || !active)
					return;
				DateTime now = DateTime.Now;
				List<Item> list = new List<Item>();
				List<object> values = new List<object>();
				lock (items)
					foreach (Item item in items.Where(i => i.active))
					{
						object value = OpcStub.ValueAt(item.node.itemID, now);
						if (all || !value.Equals(item.sent))
						{
							list.Add(item);
							values.Add(item.sent = value);
						}
					}
				int n = list.Count;
				if (n == 0)
					return;
				IntPtr handles = Marshal.AllocCoTaskMem(n * 4), pValues = Marshal.AllocCoTaskMem(n * variantSize),
					qualities = Marshal.AllocCoTaskMem(n * 2), times = Marshal.AllocCoTaskMem(n * 8), errors = Marshal.AllocCoTaskMem(n * 4);
				for (int i = 0; i < n; i++)
				{
					Marshal.WriteInt32(handles, i * 4, list[i].hClient);
					Marshal.GetNativeVariantForObject(values[i], pValues + i * variantSize);
					Marshal.WriteInt16(qualities, i * 2, 0xC0);
					Marshal.WriteInt64(times, i * 8, now.ToFileTimeUtc());
					Marshal.WriteInt32(errors, i * 4, 0);
				}
				try
				{
					Type dataCallback = callback.GetType().GetInterface("IOPCDataCallback");
					dataCallback.GetMethod("OnDataChange").Invoke(callback,
						new object[] { transactionID, hClientGroup, 0, 0, n, handles, pValues, qualities, times, errors });
				}
				catch
				{
					// a client failing in its callback is the client's business
				}
				finally
				{
					for (int i = 0; i < n; i++)
						if (values[i] is string)
							Marshal.FreeBSTR(Marshal.ReadIntPtr(pValues + i * variantSize, 8));
					foreach (IntPtr p in new[] { handles, pValues, qualities, times, errors })
						Marshal.FreeCoTaskMem(p);
				}
			}
		}

		// IConnectionPointContainer: the one connection point is IOPCDataCallback
		public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { ppCP = this; }
		public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotImplementedException(); }

		// IConnectionPoint
		public void Advise(object pUnkSink, out int pdwCookie) { sink = pUnkSink; pdwCookie = 1; }
		public void Unadvise(int dwCookie) { sink = null; }
		public void GetConnectionInterface(out Guid pIID) { pIID = new Guid("39c13a70-011e-11d0-9675-0020afd8adb3"); }
		public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
		public void EnumConnections(out IEnumConnections ppEnum) { throw new NotImplementedException(); }
	}
}
