/*
 * Holds the client-side state of one OPC item and builds a tree of items by walking a server's
 * address space through the OPC browse interface. Branch objects hold child branches and OpcItem
 * leaves; Browse fills the tree recursively and GetItems flattens it into a list.
 */
using System;
using System.Collections.Generic;
using weldeMex.Opc;
using System.Runtime.InteropServices;
using System.Collections;
using weldeMex.KS;

namespace weldeMex.Opc
{
    public class OpcItem // Класc для хранения собственных параметров элемента
    {
        public OpcItem() { }

        public string name;
        public string ItemID;
        public int handleServer;
        public int handleClient;
        public int error;
        public object value;
        public DateTime time;
        public ushort quality;
        /// <summary>
        /// Number of current uses by VT entries; OpcData raises and lowers it and sets the active
        /// flag from it.
        /// </summary>
        public int useCount;
        public List<ksNode> nodes;
        public bool active = true;

        /// <summary>
        /// Copies the error code, value and quality from a server's item state.
        /// </summary>
        public void SetState(OPCItemState itemState, int timeSpan)
        {
            error = itemState.Error;
            value = itemState.DataValue;
            quality = (ushort)itemState.Quality;
            // Turns the FILETIME (UTC, counted from 1601) into local time; converting it at year 425 and
            // adding 1600 years put the old local mean time offset of the zone (Moscow: +2:30) into it.
            // The added timeSpan seconds are the per-server clock correction.
            time = DateTime.FromFileTime(itemState.TimeStamp).AddSeconds(timeSpan);
        }
    }


    public class Branch : ArrayList
    {
        public string name;

        /// <summary>
        /// Appends leaves depth-first in stored order; any element that is not a Branch is cast to
        /// OpcItem.
        /// </summary>
        public void GetItems(List<OpcItem> list)
        {
            foreach (object o in this)
            {
                Branch b = o as Branch;
                if (b != null)
                {
                    b.GetItems(list);
                }
                else
                {
                    list.Add((OpcItem)o);
                }
            }
        }

        /// <summary>
        /// For each child branch name at the current browse position, moves down, recurses, lists
        /// that branch's leaves with their full item IDs and moves back up, so the browse position
        /// is the same on return. Leaves are attached to the child branch, so the branch this is
        /// called on receives no leaves of its own.
        /// </summary>
        public void Browse(IOPCBrowseServerAddressSpace ifBrowse)
        {
            ArrayList lstBranches;
            Browse(ifBrowse, OPCBROWSETYPE.OPC_BRANCH, out lstBranches);

            foreach (string sBranchName in lstBranches)
            {
                Branch branch = new Branch() { name = sBranchName };
                Add(branch);

                ifBrowse.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_DOWN, sBranchName);
                branch.Browse(ifBrowse);

                ArrayList lstLeaves;
                Browse(ifBrowse, OPCBROWSETYPE.OPC_LEAF, out lstLeaves);
                foreach (string sLeafName in lstLeaves)
                {
                    OpcItem item = new OpcItem() { name = sLeafName };
                    branch.Add(item);

                    String s;
                    ifBrowse.GetItemID(sLeafName, out s);
                    item.ItemID = s;
                }

                ifBrowse.ChangeBrowsePosition(OPCBROWSEDIRECTION.OPC_BROWSE_UP, "");
            }
        }

        /// <summary>
        /// Lists branch or leaf names at the current position with no name filter and no
        /// access-rights filter. Names are read in batches of 100 until Next returns a code other
        /// than S_OK (0), which happens on the last, short batch. lst stays null if no enumerator
        /// is returned.
        /// </summary>
        void Browse(IOPCBrowseServerAddressSpace ifBrowse, OPCBROWSETYPE typ, out ArrayList lst)
        {
            lst = null;

            UCOMIEnumString enumStr = null;
            Object unk;

            ifBrowse.BrowseOPCItemIDs(typ, "", 0, (OPCACCESSRIGHTS)0, out unk);
            enumStr = (UCOMIEnumString)unk;
            unk = null;

            if (enumStr == null)
                return;

            lst = new ArrayList(500);
            
            Int32 inum = 0;
            String[] str = new string[100];

            int retVal;
            do
            {
                inum = 0;
                retVal = enumStr.Next(100, str, out inum);

                if (inum > 0)
                    for (int i = 0; i < inum; ++i)
                        lst.Add(str[i]);
            }
            while (retVal == 0);
            
            // The COM enumerator is released here rather than left to garbage collection.
            if (Marshal.IsComObject(enumStr))
                Marshal.ReleaseComObject(enumStr);
            enumStr = null;

            lst.TrimToSize();
        }
    }
}
