/*
 * Keeps per-archive settings for every node of the points tree and shows them as a block of grid
 * columns. Each archive is one header column under the grid's archive column, and each tree node's
 * ArchiveInfoNodeData holds a list with one ArchiveInfo per archive. The code keeps the column's
 * position and the list index equal, so getArchiveIndex on any cell column gives the list index to
 * read or write. The static helpers map column IDs in the 300s to ArchiveInfo fields for display,
 * editing and comparison with the parent node, and most edits are copied down to the node's whole
 * subtree. PointsForm must be set before the instance methods run, because they reach the tree and
 * grid through it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace weldeMex.ProjectControl
{
   public class Archive
   {
      /// <summary>
      /// Created on the first read of Instance and reused after that.
      /// </summary>
      private static Archive _instance;
      public static Archive Instance
      {
         get
         {
            if(_instance == null)
            {
               _instance = new Archive();
            }
            return _instance;
         }
      }

      /// <summary>
      /// Source of the tree and grid for every instance method. It stays null until assigned, so
      /// those methods fail before then.
      /// </summary>
      public PointsConfigForm PointsForm { get; set; }

      private Archive()
      {

      }

      /// <summary>
      /// Every archive cell column uses an ID from 300 to 399 (301–312 and 330 in
      /// createArchiveColumns), so a range check identifies them.
      /// </summary>
      public static bool isArchiveCol(KS.GridColumn col)
      {
         return ((col.ID >= 300) && (col.ID < 400));
      }

      #region Manipulating archives
      public void addArchive(KS.ksNode node)
      {
         // Walks every node on the Next chain and appends one entry to each, so every list gains a
         // slot for the new archive. That slot's index must match the new column's position among
         // the archive columns.
         for(KS.ksNode n = PointsForm.Tree.Nodes.First; n != null; n = n.Next)
         {
            ((ArchiveInfoNodeData)n.Data).arhivInfo.Add(new ArchiveInfo());
         }

         createArchiveColumns(PointsForm.Grid._arhivCol, node);
      }

      public void removeArchive(KS.ksNode node)
      {
         KS.GridColumns cols = PointsForm.Grid._arhivCol.Children;
         for(int i = 0; i < cols.Count; i++)
         {
            if(cols[i].Data == node)
            {
               // The column and each node's entry are removed at the same index i, which keeps the
               // two in step; later archives shift down by one in both.
               cols.RemoveAt(i);
               for(KS.ksNode n = PointsForm.Tree.Nodes.First; n != null; n = n.Next)
               {
                  ((ArchiveInfoNodeData)n.Data).arhivInfo.RemoveAt(i);
               }

               // Only the first column bound to the node is removed. If no column matches, nothing
               // changes.
               break;
            }
         }
      }

      public void renameArchive(KS.ksNode node, string text)
      {
         // getArchiveColumn returns null for an unknown archive, and this line then throws.
         getArchiveColumn(node).Caption = text;
      }

      /// <summary>
      /// Finds the archive header column whose Data is the archive node, as set in
      /// createArchiveColumns, or returns null.
      /// </summary>
      public KS.GridColumn getArchiveColumn(KS.ksNode archive)
      {
         foreach(KS.GridColumn col in PointsForm.Grid._arhivCol.Children)
         {
            if(col.Data == archive)
            {
               return col;
            }
         }
         return null;
      }

      public int getArchiveIndex(KS.ksNode archive)
      {
         KS.GridColumn col = getArchiveColumn(archive);
         return getArchiveIndex(col);
      }

      public static int getArchiveIndex(KS.GridColumn col)
      {
         // Climbs until the column's parent has no parent. With the archive root column at top
         // level, this stops at the archive header. Example: the 303 cell goes up to its 330
         // group, then to the 301 header, whose parent is the root.
         while(col.Parent.Parent != null)
         {
            col = col.Parent;
         }

         // The header's position among its siblings is the archive's index into each node's
         // arhivInfo list. The method returns -1 if it is not found.
         for(int i = 0; i < col.Parent.Children.Count; i++)
         {
            if(col.Parent.Children[i] == col)
            {
               return i;
            }
         }
         return -1;
      }

      /// <summary>
      /// Throws when i is outside the node's list, for example the -1 from getArchiveIndex.
      /// </summary>
      public static ArchiveInfo getArchiveInfo(int i, KS.ksNode node)
      {
         return ((ArchiveInfoNodeData)node.Data).arhivInfo[i];
      }
      #endregion

      #region Auxiliary methods
      /// <summary>
      /// Builds one archive's header column (ID 301, captioned with the node text and bound to the
      /// node through Data) and its cell columns. Columns 303–306 sit under an extra 330 group, so
      /// cells lie one or two levels below the header, and getArchiveIndex climbs past both levels.
      /// </summary>
      public static void createArchiveColumns(KS.GridColumn archivesCol, KS.ksNode node)
      {
         ContentAlignment top = ContentAlignment.TopCenter;
         ContentAlignment left = ContentAlignment.TopLeft;

         KS.ksGrid Grid = archivesCol.Grid;
         KS.GridColumn CArc = Grid.AddColumn(301, 150, node.Text, left, archivesCol);
         CArc.Data = node;

         Grid.AddColumn(302, 50, "Да/Нет", top, CArc);

         KS.GridColumn switchCondition = Grid.AddColumn(330, 100, "Условие", left, CArc);
         Grid.AddColumn(303, 30, "Вкл.", left, switchCondition);
         Grid.AddColumn(304, 100, "Сборка (dll, exe)", left, switchCondition);
         Grid.AddColumn(305, 100, "Namespace", left, switchCondition);
         Grid.AddColumn(306, 100, "ClassName", left, switchCondition);

         Grid.AddColumn(307, 120, "Время начала", left, CArc);
         Grid.AddColumn(308, 120, "Время конца", left, CArc);

         Grid.AddColumn(309, 60, "Апертура", left, CArc);
         Grid.AddColumn(310, 60, "Не реже, сек.", top, CArc);

         // The 311 caption reads "to table" for SQL-format archives and "to file" for other
         // formats; both store the same table field.
         Grid.AddColumn(311, 60, IsSqlArchive(node) ? "В таблицу" : "В файл", left, CArc);
         Grid.AddColumn(312, 150, "Примечание", left, CArc);
      }

      private static bool IsSqlArchive(KS.ksNode node)
      {
         return ((ArchivatorData)node.Data).Format == ArchiveFormat.Sql;      
      }

      private static ArchivatorData getArchive(KS.GridColumn col)
      {
         return (ArchivatorData)((KS.ksNode)col.Parent.Data).Data;
      }
      #endregion

      #region Manipulating presentation
      /// <summary>
      /// Only 302 and 303 hold booleans, and they show as check boxes only for an actual node.
      /// </summary>
      public static bool isCheckBoxCell(KS.ksNode node, KS.GridColumn col)
      {
         switch(col.ID)
         {
            case 302:
            case 303:
               return node != null;

            default:
               return false;
         }
      }

      public static bool isEditableCell(KS.ksNode node, KS.GridColumn col)
      {
         switch(col.ID)
         {
            case 304:
            case 305:
            case 306:
            case 307:
            case 308:
            case 310:
            case 311:
            case 312:
               return node != null;

            // Aperture is editable only on float tags, folders and logic devices, the same node
            // kinds that getValue displays and setAperture writes.
            case 309:
               return weldeMexTree.IsFloatTag(node) || weldeMexTree.IsFolder(node) || weldeMexTree.IsLogicDevice(node);

            default:
               return false;
         }
      }

      public static ContentAlignment getAlignment(KS.ksNode node, KS.GridColumn col)
      {
         switch(col.ID)
         {
            case 309:
            case 310:
               return ContentAlignment.MiddleRight;

            case 307:
            case 308:
               return ContentAlignment.MiddleCenter;

            default:
               return ContentAlignment.MiddleLeft;
         }
      }

      public static HorizontalAlignment getHorzAlignment(KS.ksNode node, KS.GridColumn col)
      {
         switch(col.ID)
         {
            case 309:
            case 310:
               return HorizontalAlignment.Right;

            case 307:
            case 308:
               return HorizontalAlignment.Center;

            default:
               return HorizontalAlignment.Left;
         }
      }

      /// <summary>
      /// The column ID selects the field and getArchiveIndex selects the archive. A null result
      /// means an empty cell.
      /// </summary>
      public static string getStr(KS.ksNode node, KS.GridColumn col)
      {
         return getValue(col.ID, getArchiveIndex(col), node);
      }

      public static bool getBoolValue(int id, int i, KS.ksNode node)
      {
         ArchiveInfo info = getArchiveInfo(i, node);
         switch(id)
         {
            case 302:
               return info.doArhiv;

            case 303:
               return info.conditionIsOn;

            default:
               // Only 302 and 303 have boolean values; any other ID throws.
               throw new Exception("Недопустимый id");
         }
      }

      public static void setValue(string value, KS.ksNode node, KS.GridColumn col)
      {
         int i = getArchiveIndex(col);
         // Trimmed here, so an entry of only spaces counts as empty in the cases below.
         value = value.Trim();

         switch(col.ID)
         {
            case 304:
            case 305:
            case 306:
            case 312:
               // These values are copied to the whole subtree, except 312, which setArchiveValues
               // keeps on this node only.
               setArchiveValues(col.ID, i, node, value);
               break;

            case 309:
               setAperture(col.ID, node, i, value);
               break;

            case 310:
               // Empty text means 0, which getValue shows as empty. Non-integer text makes
               // int.Parse throw.
               int freq = value.Trim() == "" ? 0 : int.Parse(value);
               setArchiveValues(col.ID, i, node, freq);
               break;

            case 311:
               // The 311 value is set on this node only, not on its descendants.
               setArchiveValue(col.ID, i, node, value);
               break;

            case 307:
            case 308:
               // DateTime.MinValue marks an unset time, and getValue shows it as empty.
               DateTime date = value.Trim() == "" ? DateTime.MinValue : DateTime.Parse(value);
               setArchiveValues(col.ID, i, node, date);
               break;
         }
      }

      public static void invertBoolValue(KS.ksNode node, KS.GridColumn col, bool value)
      {
         // Stores the given value on the node and its subtree. Columns other than 302 and 303 are
         // ignored.
         switch(col.ID)
         {
            case 302:
            case 303:
               int i = getArchiveIndex(col);
               setArchiveValues(col.ID, i, node, value);
               break;
         }
      }

      public static bool containsArchivation(KS.ksNode node)
      {
         // The root always counts as archived.
         if(node.Parent == null)//root
         {
            return true;
         }

         // True when any archive's settings on this node differ from the parent's.
         for(int i = 0; i < ((ArchiveInfoNodeData)node.Data).arhivInfo.Count; i++)
         {
            if(containsDifferences(i, node))
            {
               return true;
            }
         }
         return false;
      }

      public static bool differsFromParent(int id, int i, KS.ksNode node)
      {
         if(node.Parent == null)//if node is root
         {
            return true;
         }

         switch(id)
         {
            case 302:
            case 303:
               return getBoolValue(id, i, node) != getBoolValue(id, i, node.Parent);

            default:
               // Strings are compared by content, and null equals null. So an unset start time on
               // both nodes, or aperture on a node kind that does not carry it, counts as equal.
               return getValue(id, i, node) != getValue(id, i, node.Parent);
         }
      }

      public static bool containsDifferences(int i, KS.ksNode node)
      {
         if(node.Parent == null)
         {
            return true;
         }

         // 312 (the note) is left out, so differing notes alone do not count. A change between
         // percent and absolute aperture is still caught through 309, because the formatted text
         // ends in '%'.
         int[] ids = new int[] { 302, 303, 304, 305, 306, 307, 308, 309, 310, 311 };
         foreach(int id in ids)
         {
            if(differsFromParent(id, i, node))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// There is no root check here, but differsFromParent returns true for the root anyway.
      /// </summary>
      public static bool containsDifferences(int i, KS.ksNode node, int[] ids)
      {
         foreach(int id in ids)
         {
            if(differsFromParent(id, i, node))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Returns null for 302 and 303, for unknown IDs, for unset times, for non-positive aperture
      /// or frequency, and for aperture on node kinds that do not carry it.
      /// </summary>
      private static string getValue(int id, int i, KS.ksNode node)
      {
         ArchiveInfo info = getArchiveInfo(i, node);
         switch(id)
         {
            case 304:
               return info.AssemblyName;

            case 305:
               return info.NamespaceName;

            case 306:
               return info.ClassName;

            case 307:
               if(info.startTime != DateTime.MinValue)
               {
                  return info.startTime.ToString();
               }
               break;

            case 308:
               if(info.finishTime != DateTime.MinValue)
               {
                  return info.finishTime.ToString();
               }
               break;

            case 309:
               if(info.aperture > 0)
               {
                  if(weldeMexTree.IsFloatTag(node) || weldeMexTree.IsFolder(node) || weldeMexTree.IsLogicDevice(node))
                  {
                     // Example: an aperture of 2.5 with aperturePercent set is formatted with
                     // ModulesConfigForm.NumberFormat and followed by '%'.
                     return info.aperture.ToString(ModulesConfigForm.NumberFormat) + (info.aperturePercent ? "%" : "");
                  }
               }
               break;

            case 310:
               if(info.freq > 0)
               {
                  return info.freq.ToString();
               }
               break;

            case 311:
               return info.table;

            case 312:
               return info.prim;
         }
         return null;
      }

      private static void setArchiveValues(int id, int i, KS.ksNode node, object value)
      {
         // Notes apply to the node alone.
         if(id == 312)
         {
            setArchiveValue(id, i, node, value);
            return;
         }

         // The walk covers the node and all its descendants, relying on Next to visit nodes in
         // depth-first order. It stops at the node after the last descendant, or at node.Next when
         // there are none. Example: for folder F with children T1 and T2 and next sibling G, the
         // stop is G, so F, T1 and T2 are set.
         KS.ksNode descendantNext = node.LastDescendant;
         if(descendantNext == null)
         {
            descendantNext = node.Next;
         }
         else
         {
            descendantNext = descendantNext.Next;
         }

         for(KS.ksNode a = node; a != descendantNext; a = a.Next)
         {
            setArchiveValue(id, i, a, value);
         }
      }

      /// <summary>
      /// value must have the field's exact type, or the cast throws: bool for 302/303, string for
      /// 304–306, 311 and 312, DateTime for 307/308, double for 309/399, int for 310. Unknown IDs
      /// change nothing.
      /// </summary>
      private static void setArchiveValue(int id, int i, KS.ksNode node, object value)
      {
         ArchiveInfo info = getArchiveInfo(i, node);
         switch(id)
         {
            case 302:
               info.doArhiv = (bool)value;
               break;

            case 303:
               info.conditionIsOn = (bool)value;
               break;

            case 304:
               info.AssemblyName = (string)value;
               break;

            case 305:
               info.NamespaceName = (string)value;
               break;

            case 306:
               info.ClassName = (string)value;
               break;

            case 307:
               info.startTime = (DateTime)value;
               break;

            case 308:
               info.finishTime = (DateTime)value;
               break;

            case 311:
               info.table = (string)value;
               break;

            case 309:
               info.aperture = (double)value;
               info.aperturePercent = false;
               break;

            // 399 is not a grid column. setAperture uses it to store the aperture together with
            // the percent flag.
            case 399: //percent
               info.aperture = (double)value;
               info.aperturePercent = true;
               break;

            case 310:
               info.freq = (int)value;
               break;

            case 312:
               info.prim = (string)value;
               break;
         }
      }

      private static void setAperture(int id, KS.ksNode node, int i, string value)
      {
         // A negative result means a percent aperture; only its magnitude is stored.
         double aperture = getAperture(value);

         KS.ksNode descendantNext = node.LastDescendant;
         if(descendantNext == null)
         {
            descendantNext = node.Next;
         }
         else
         {
            descendantNext = descendantNext.Next;
         }

         for(KS.ksNode a = node; a != descendantNext; a = a.Next)
         {
            // Nodes of other kinds in the subtree keep their aperture.
            if(weldeMexTree.IsLogicDevice(a) || weldeMexTree.IsFolder(a) || weldeMexTree.IsFloatTag(a))
            {
               // Example: "5%" gives -5, stored as 5 with aperturePercent set; "5" stores 5 with
               // the flag cleared; empty text stores 0, which shows as empty.
               setArchiveValue(aperture < 0 ? 399/*in percent*/ : 309, i, a, Math.Abs(aperture));
            }
         }
      }

      /// <summary>
      /// The sign carries the percent flag: "5%" gives -5, "5" and "-5" both give 5, and empty text
      /// gives 0. Parsing uses ModulesConfigForm.NumberFormat and throws on text that is not a
      /// number.
      /// </summary>
      internal static double getAperture(string value)
      {
         value = value.Trim();
         double aperture = 0;
         bool percent = false;

         if(value != "")
         {
            int lastIndex = value.Length - 1;
            percent = (value[lastIndex] == '%');
            aperture = double.Parse(percent ? value.Substring(0, lastIndex) : value, ModulesConfigForm.NumberFormat);
         }
         return Math.Abs(aperture) * (percent ? -1 : 1);
      }
      #endregion

      /// <summary>
      /// True when no node on the tree's Next chain has doArhiv set for this archive.
      /// </summary>
      internal bool isEmpty(KS.ksNode archiveNode)
      {
         int i = getArchiveIndex(archiveNode);
         for(KS.ksNode n = PointsForm.Tree.Nodes.First; n != null; n = n.Next)
         {
            if(getArchiveInfo(i, n).doArhiv)
            {
               return false;
            }
         }
         return true;
      }
   }
}
