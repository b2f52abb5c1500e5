/*
 * Builds the "Расчеты" column group of a ksGrid (IDs 200–211) and maps each column ID to cell
 * behaviour: checkbox or editable, alignment, displayed text and parsing of edits. The value
 * formula (202) is stored directly on ItemData. Every other calculation setting lives in the
 * node's CalcInfo, which setValue creates on first write. A percent aperture is carried internally
 * as a negative number by getAperture, then split into a magnitude and the aperturePercent flag,
 * and getStr rebuilds the "%" text.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using weldeMex.KS;
using weldeMex.ProjectControl;

namespace weldeMex.ProjectControl
{
  public class CalcColumn
  {
    /// <summary>
    /// Group column 200 is created first because every later column names it, or subgroup 201 or
    /// 204 under it, as parent.
    /// </summary>
    public static void createColumns(ksGrid grid)
    {
      ContentAlignment al = ContentAlignment.TopLeft;
      ContentAlignment am = ContentAlignment.TopCenter;
      GridColumn group = grid.AddColumn(200, 100, "Расчеты", al, null);
      grid.AddColumn(211, 70, "Отключить", am, group);
      grid.AddColumn(208, 60, "Апертура", am, group);
      grid.AddColumn(209, 90, "Периодичность расчета, сек.", am, group);
      grid.AddColumn(210, 120, "Макс. промежуток между посылками, сек.", am, group);
      GridColumn subgroup = grid.AddColumn(201, 100, "Расчет по формуле", al, group);
      grid.AddColumn(202, 200, "Формула расчета значения", al, subgroup);
      grid.AddColumn(203, 200, "Формула расчета качества", al, subgroup);
      subgroup = grid.AddColumn(204, 130, "Расчет по алгоритму в DLL", al, group);
      grid.AddColumn(205, 100, "Сборка (dll, exe)", al, subgroup);
      grid.AddColumn(206, 100, "Namespace", al, subgroup);
      grid.AddColumn(207, 100, "ClassName", al, subgroup);
    }

    /// <summary>
    /// The range also covers the group header IDs 200, 201 and 204, not only data columns.
    /// </summary>
    public static bool IsCalcColumn(GridColumn col)
    {
      int colID = col.ID;
      return colID >= 200 && colID < 300;
    }

    /// <summary>
    /// Column 211 is shown as a checkbox rather than edited as text; invertBoolValue toggles it.
    /// </summary>
    public static bool isCheckBoxCell(ksNode node, GridColumn col)
    {
      int colID = col.ID;
      return (colID == 211 && weldeMexTree.IsCalcTag(node));
    }

    /// <summary>
    /// The value formula is editable on any tag, other settings only on calculation tags, and
    /// aperture additionally only on float tags; headers and 211 return false.
    /// </summary>
    public static bool IsEditableCell(ksNode node, GridColumn col)
    {
      switch (col.ID)
      {
        case 202: // формула расчета значения
          return weldeMexTree.IsTag(node);
        case 203: // формула расчета качества
        case 205: // сборка (dll, exe)
        case 206: // namespace
        case 207: // ClassName
        case 209: // периодичность расчета
        case 210: // макс. промежуток между посылками
          return weldeMexTree.IsCalcTag(node);
        case 208: // апертура
          return weldeMexTree.IsCalcTag(node) && weldeMexTree.IsFloatTag(node);
      }
      return false;
    }

    /// <summary>
    /// The node is not used; text columns are left-aligned and numeric ones right-aligned.
    /// </summary>
    public static ContentAlignment GetAlignment(ksNode node, GridColumn col)
    {
      switch (col.ID)
      {
        case 202: // формула расчета значения
        case 203: // формула расчета качества
        case 205: // сборка (dll, exe)
        case 206: // namespace
        case 207: // ClassName
          return ContentAlignment.MiddleLeft;
        default:
          return ContentAlignment.MiddleRight;
      }
    }

    public static HorizontalAlignment GetHorzAlignment(ksNode node, GridColumn col)
    {
      // Archive columns are handled first, so the same method serves both column families.
      if (Archive.isArchiveCol(col))
      {
        return Archive.getHorzAlignment(node, col);
      }
      switch (col.ID)
      {
        case 202: // формула расчета значения
        case 203: // формула расчета качества
        case 205: // сборка (dll, exe)
        case 206: // namespace
        case 207: // ClassName
          return HorizontalAlignment.Left;
        default:
          return HorizontalAlignment.Right;
      }
    }

    /// <summary>
    /// For a calculation tag without CalcInfo this returns null at once, even for column 202;
    /// column 202 is handled after the switch.
    /// </summary>
    public static string getStr(ksNode node, GridColumn col)
    {
      ItemData data = node.Data as ItemData;
      if (weldeMexTree.IsCalcTag(node))
      {
        CalcInfo calcInfo = data.calcInfo;
        if (calcInfo == null)
          return null;

        switch (col.ID)
        {
          case 205: // сборка (dll, exe)
            return calcInfo.AssemblyName;
          case 206: // namespace
            return calcInfo.NamespaceName;
          case 207: // ClassName
            return calcInfo.ClassName;
          case 203: // формула расчета качества
            return calcInfo.FormulaQuality;
          case 208: // апертура
            if (weldeMexTree.IsCalcTag(node) && weldeMexTree.IsFloatTag(node))
            {
              // Aperture 5 with aperturePercent set displays as "5%".
              return calcInfo.aperture.ToString(ModulesConfigForm.NumberFormat) + (calcInfo.aperturePercent ? "%" : "");
            }
            break;
          case 209: // периодичность расчета
            return calcInfo.calcInterval.ToString();
          case 210: // макс. промежуток между посылками
            // Zero means no limit set and is shown as an empty cell, matching setValue's treatment
            // of blank input.
            if (calcInfo.transmitInterval != 0)
            {
              return calcInfo.transmitInterval.ToString();
            }
            break;
        }
      }
      if (weldeMexTree.IsTag(node) && col.ID == 202)
      { // формула расчета значения
        return ((ItemData)node.Data).formula;
      }
      return null;
    }

    /// <summary>
    /// No node-type check is made here; the first switch writes 202 directly and returns early for
    /// unrelated IDs, so CalcInfo is not created for them.
    /// </summary>
    public static void setValue(string value, ksNode node, GridColumn col)
    {
      ItemData data = node.Data as ItemData;
      switch (col.ID)
      {
        case 202: // формула расчета значения
          ((ItemData)node.Data).formula = value;
          return;
        case 203: // формула расчета качества
        case 205: // сборка (dll, exe)
        case 206: // namespace
        case 207: // ClassName
        case 208: // апертура
        case 209: // периодичность расчета
        case 210: // макс. промежуток между посылками
          break;
        default:
          return;
      }

      CalcInfo calcInfo = data.calcInfo;
      if (calcInfo == null)
      {
        calcInfo = new CalcInfo();
        data.calcInfo = calcInfo;
      }

      switch (col.ID)
      {
        case 205: // сборка (dll, exe)
          calcInfo.AssemblyName = value;
          return;
        case 206: // namespace
          calcInfo.NamespaceName = value;
          return;
        case 207: // ClassName
          calcInfo.ClassName = value;
          return;
        case 203: // формула расчета качества
          calcInfo.FormulaQuality = value;
          return;
        case 208: // апертура
          // "12.5%" gives -12.5, stored as aperture 12.5 with aperturePercent true; "-3" gives 3
          // with no percent.
          double aperture = getAperture(value);
          calcInfo.aperture = Math.Abs(aperture);
          calcInfo.aperturePercent = aperture < 0;
          return;
        case 209: // периодичность расчета
          // Unlike 210, blank or non-numeric text throws FormatException here.
          calcInfo.calcInterval = int.Parse(value);
          return;
        case 210: // макс. промежуток между посылками
          calcInfo.transmitInterval = (value.Trim() == "" ? 0 : int.Parse(value));
          return;
      }
    }

    /// <summary>
    /// Only column 211 yields a value; a node without CalcInfo reads as not disabled.
    /// </summary>
    public static bool getBoolValue(GridColumn col, ksNode node)
    {
      CalcInfo calcInfo = ((ItemData)node.Data).calcInfo;
      if (calcInfo != null)
      {
        switch (col.ID)
        {
          case 211: // выключен
            return calcInfo.disabled;
        }
      }
      return false;
    }

    /// <summary>
    /// The value argument is ignored: the flag flips from its current state, and nothing happens
    /// without CalcInfo.
    /// </summary>
    public static void invertBoolValue(ksNode node, GridColumn col, bool value)
    {
      CalcInfo calcInfo = ((ItemData)node.Data).calcInfo;
      if (calcInfo != null)
      {
        switch (col.ID)
        {
          case 211: // выключен
            calcInfo.disabled = !calcInfo.disabled;
            return;
        }
      }
    }

    /// <summary>
    /// A trailing "%" is removed and reported by a negative result; the sign typed by the user is
    /// discarded by Math.Abs. Empty input gives 0, and text that is not a number makes double.Parse
    /// throw.
    /// </summary>
    private static double getAperture(string value)
    {
      value = value.Trim();
      double d = 0;
      bool percent = false;
      if (value != "")
      {
        int l = value.Length - 1;
        percent = (value[l] == '%');
        d = double.Parse(percent ? value.Substring(0, l) : value, ModulesConfigForm.NumberFormat);
      }
      return Math.Abs(d) * (percent ? -1 : 1);
    }
  }
}
