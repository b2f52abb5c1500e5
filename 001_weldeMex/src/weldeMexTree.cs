/*
 * Provides a project tree control and a set of static tests that classify its nodes. Each test
 * works from a node's ImageIndex, its ID and the kind of its ancestors. Computer nodes (image 9)
 * hold modules, and each module kind has its own image. A module's settings rows are told apart by
 * ID, and the same ID means different settings in different modules. getModule finds a node's
 * level-1 ancestor, and getModuleAsEnum maps that ancestor's image to a Modules value. IsIP and
 * IsPort use that value to decide which IDs count.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

namespace weldeMex
{
public class weldeMexTree : KS.ksTree
{
    public weldeMexTree()
    {
        // Nodes draw from the shared image list, so the ImageIndex values tested below are
        // positions in that list.
        DefaultStyle.Images = Images.ImageList;
        RowClickFocus = true;
        // Replaces the default expander glyph with the minus image for expanded nodes and the plus
        // image for collapsed ones, drawn at the top-left of the glyph area.
        base.PlusMinusDraw += delegate(object sender, KS.NodePlusMinusDrawEventArgs e) { e.Graphics.DrawImage(e.Node.Expanded ? KS.Images.minus : KS.Images.plus, e.PlusMinusRect.Location); };
    }

    public static bool IsComputer(KS.ksNode node)           { return node != null && node.ImageIndex == 9; }
    /// <summary>
    /// An OPC folder is a folder node whose text is exactly OPC and whose parent is a computer
    /// node.
    /// </summary>
    public static bool IsOpcFolder(KS.ksNode node)          { return IsFolder(node) && node.Text == "OPC" && IsComputer(node.Parent); }
    public static bool IsOpcServer(KS.ksNode node)          { return node != null && node.ImageIndex == 7; }
    public static bool IsFolder(KS.ksNode node)             { return node != null && node.ImageIndex == 6; }
    
    /// <summary>
    /// Each module test pairs an image index with a computer parent, so a node with the same image
    /// elsewhere in the tree is not a module.
    /// </summary>
    public static bool IsProjectControl(KS.ksNode node)     { return node != null && node.ImageIndex == 26 && IsComputer(node.Parent); }
    public static bool IsFaultRepair(KS.ksNode node)        { return node != null && node.ImageIndex == 27 && IsComputer(node.Parent); }
    public static bool IsMnemoEditor(KS.ksNode node)        { return node != null && node.ImageIndex == 18 && IsComputer(node.Parent); }
    public static bool IsStorage(KS.ksNode node)            { return node != null && node.ImageIndex == 25 && IsComputer(node.Parent); }
    public static bool IsMnemoStorage(KS.ksNode node)       { return node != null && node.ImageIndex == 12 && IsComputer(node.Parent); }
    public static bool IsTranslator(KS.ksNode node)         { return node != null && node.ImageIndex == 10 && IsComputer(node.Parent); }
    public static bool IsManualInput(KS.ksNode node)        { return node != null && node.ImageIndex == 28 && IsComputer(node.Parent); }
    public static bool IsRetranslator(KS.ksNode node)       { return node != null && node.ImageIndex == 11 && IsComputer(node.Parent); }
    /// <summary>
    /// A message generator sits under a retranslator, not directly under a computer.
    /// </summary>
    public static bool IsMessageGenerator(KS.ksNode node)   { return node != null && node.ImageIndex == 14 && IsRetranslator(node.Parent); }
    public static bool IsArchiv(KS.ksNode node)             { return node != null && node.ImageIndex == 13 && IsComputer(node.Parent); }
    public static bool IsMnemoViewer(KS.ksNode node)        { return node != null && node.ImageIndex == 19 && IsComputer(node.Parent); }
    public static bool IsGraphicViewer(KS.ksNode node)      { return node != null && node.ImageIndex == 20 && IsComputer(node.Parent); }
    public static bool IsMessageReceiver(KS.ksNode node)    { return node != null && node.ImageIndex == 21 && IsComputer(node.Parent); }

    /// <summary>
    /// Image indices 0–4 are the five tag types, and IsTag accepts any index below 5.
    /// </summary>
    public static bool IsIntTag(KS.ksNode node)             { return node != null && node.ImageIndex == 0; }
    public static bool IsFloatTag(KS.ksNode node)           { return node != null && node.ImageIndex == 1; }
    public static bool IsBoolTag(KS.ksNode node)            { return node != null && node.ImageIndex == 2; }
    public static bool IsStringTag(KS.ksNode node)          { return node != null && node.ImageIndex == 3; }
    public static bool IsDateTimeTag(KS.ksNode node)        { return node != null && node.ImageIndex == 4; }
    /// <summary>
    /// Casts Data to ItemData, so it throws if a tag node carries any other data type.
    /// </summary>
    public static bool IsCalcTag(KS.ksNode node)            { return IsTag(node) && ((ItemData)node.Data).calcInfo != null; }
    public static bool IsManualTag(KS.ksNode node)          { return IsTag(node) && ((ItemData)node.Data).isManual; }
    /// <summary>
    /// Any tag without calcInfo counts as an OPC tag, including a manual one.
    /// </summary>
    public static bool IsOpcTag(KS.ksNode node)             { return IsTag(node) && !IsCalcTag(node); }
    public static bool IsTag(KS.ksNode node)                { return node != null && node.ImageIndex < 5; }

    public static bool IsLogicDevice(KS.ksNode node)        { return node != null && node.ImageIndex == 8; }

    /// <summary>
    /// Protocol rows are recognised by parent module and row ID; the translator's ID 8 matches the
    /// protocol row TranslatorData builds.
    /// </summary>
    public static bool IsStorageProtocol(KS.ksNode node)      { return node != null && IsStorage(node.Parent) && node.ID == 7; }
    public static bool IsTranslatorProtocol(KS.ksNode node)   { return node != null && IsTranslator(node.Parent) && node.ID == 8; }
    public static bool IsManualInputProtocol(KS.ksNode node)  { return node != null && IsManualInput(node.Parent) && node.ID == 1; }
    /// <summary>
    /// Unlike the other protocol tests, this one accepts a row at any depth below a retranslator.
    /// </summary>
    public static bool IsRetranslatorProtocol(KS.ksNode node) { return IsRetranslatorNode(node) && (node.ID == 9 || node.ID == 11); }
    /// <summary>
    /// Archive protocol rows sit two levels below the archive module, so the grandparent is
    /// checked.
    /// </summary>
    public static bool IsArhivProtocol(KS.ksNode node)        { return node != null && node.Parent != null && IsArchiv(node.Parent.Parent) && (node.ID == 5 || node.ID == 10); }
    public static bool IsMnemoViewerProtocol(KS.ksNode node)  { return node != null && IsMnemoViewer(node.Parent) && node.ID == 14; }
    public static bool IsMessageReceiverProtocol(KS.ksNode node) { return node != null && IsMessageReceiver(node.Parent) && node.ID == 1; }

    public static bool IsTranslatorConfigItem(KS.ksNode node) { return node != null && IsTranslator(node.Parent); }
    /// <summary>
    /// ID 7 is the time-span row that TranslatorData.addTimeSpan creates.
    /// </summary>
    public static bool IsTranslatorTimeSpan(KS.ksNode node) { return node != null && IsTranslator(node.Parent) && node.ID == 7; }

    /// <summary>
    /// Walks every ancestor, not only the parent, so any descendant of a retranslator matches.
    /// </summary>
    public static bool IsRetranslatorNode(KS.ksNode node) { for (KS.ksNode parent = node != null ? node.Parent : null; parent != null; parent = parent.Parent) if (IsRetranslator(parent)) return true; return false; }
    public static bool IsRetranslatorInDataFolder(KS.ksNode node) { return node != null && node.ID == 100 && IsRetranslator(node.Parent); }
    public static bool IsRetranslatorOutDataFolder(KS.ksNode node) { return node != null && node.ID == 101 && IsRetranslator(node.Parent); }
    /// <summary>
    /// Chain of checks: retranslator, then out-data folder (ID 101), then routes (ID 8), then each
    /// route as a child of that routes node.
    /// </summary>
    public static bool IsRetranslatorRoutes(KS.ksNode node) { return node != null && node.ID == 8 && IsRetranslatorOutDataFolder(node.Parent); }
    public static bool IsRetranslatorRoute(KS.ksNode node) { return node != null && IsRetranslatorRoutes(node.Parent); }
    /// <summary>
    /// The TCP routes node has ID 102 under the in-data folder (ID 100), and each of its children
    /// is a TCP data source.
    /// </summary>
    public static bool IsRetranslatorTcpRoutes(KS.ksNode node) { return node != null && node.ID == 102 && IsRetranslatorInDataFolder(node.Parent); }
    public static bool IsRetranslatorTcpDataSource(KS.ksNode node) { return node != null && IsRetranslatorTcpRoutes(node.Parent); }
    /// <summary>
    /// Counts direct retranslator children as config rows, except the routes node and message
    /// generators.
    /// </summary>
    public static bool IsRetranslatorConfigItem(KS.ksNode node) { return node != null && IsRetranslator(node.Parent) && !IsRetranslatorRoutes(node) && !IsMessageGenerator(node); }

    public static bool IsMessageGeneratorConfig(KS.ksNode node) { return node != null && IsMessageGenerator(node.Parent) && !IsMessageGeneratorRoutes(node); }
    /// <summary>
    /// Message generator routes use ID 23; every other direct child of a generator counts as its
    /// config.
    /// </summary>
    public static bool IsMessageGeneratorRoutes(KS.ksNode node) { return node != null && node.ID == 23 && IsMessageGenerator(node.Parent); }
    public static bool IsMessageGeneratorRoute(KS.ksNode node) { return node != null && IsMessageGeneratorRoutes(node.Parent); }

    public static bool IsMessageReceiverConfig(KS.ksNode node) { return node != null && IsMessageReceiver(node.Parent); }

    public static bool IsGraphicViewerArhiv(KS.ksNode node) { return node != null && IsGraphicViewer(node.Parent) && node.ID == 2; }

    /// <summary>
    /// Also requires Level 1, so a module-like node nested deeper does not count.
    /// </summary>
    public static bool IsModule(KS.ksNode node) { return node != null && node.Level == 1 && (IsProjectControl(node) || IsFaultRepair(node) || IsMnemoEditor(node) || IsStorage(node) || IsMnemoStorage(node) || IsTranslator(node) || IsManualInput(node) || IsRetranslator(node) || IsArchiv(node) || IsMnemoViewer(node) || IsGraphicViewer(node) || IsMessageReceiver(node)); }
    public static bool IsRoute(KS.ksNode node) { return IsRetranslatorRoute(node) || IsMessageGeneratorRoute(node); }
    public static bool IsRoutes(KS.ksNode node) { return IsRetranslatorRoutes(node) || IsMessageGeneratorRoutes(node); }
    /// <summary>
    /// True if the node matches any module's protocol-row test.
    /// </summary>
    public static bool IsProtocol(KS.ksNode node) { return IsTranslatorProtocol(node) || IsManualInputProtocol(node) || IsRetranslatorProtocol(node) || IsArhivProtocol(node) || IsMessageReceiverProtocol(node) || IsMnemoViewerProtocol(node) || IsStorageProtocol(node) || IsMnemoStorageProtocol(node); }
    /// <summary>
    /// Looks up the module owning the node, then checks the ID against that module's address rows.
    /// For example, ID 5 is an address under a Translator but fails here under ManualInput, where
    /// ID 5 is a port (see IsPort). A null node or a node outside any module gives Modules.None and
    /// false.
    /// </summary>
    public static bool IsIP(KS.ksNode node) { switch (getModuleAsEnum(node)) { case Modules.Storage: case Modules.MnemoStorage: return node.ID == 11; case Modules.Translator: return node.ID == 5 || node.ID == 9; case Modules.ManualInput: return node.ID == 2 || node.ID == 4; case Modules.Retranslator: return node.ID == 12 || node.ID == 14; case Modules.Archivator: return node.ID == 8 || node.ID == 15; case Modules.MnemoViewer: return node.ID == 4 || node.ID == 15; case Modules.MessageReceiver: return node.ID == 4 || node.ID == 7; } return false; }
    /// <summary>
    /// Same lookup as IsIP but for port rows. The Retranslator and Archivator cases break out to
    /// the final false when no ID matches.
    /// </summary>
    public static bool IsPort(KS.ksNode node) { Modules module = getModuleAsEnum(node); switch (module) { case Modules.Storage: case Modules.MnemoStorage: return node.ID == 8 || node.ID == 9 || node.ID == 10; case Modules.Translator: return node.ID == 6 || node.ID == 10; case Modules.ManualInput: return node.ID == 3 || node.ID == 5; case Modules.Retranslator: switch (node.ID) { case 1: case 6: case 8: case 13: case 15: case 24: return true; } break; case Modules.Archivator: switch (node.ID) { case 6: case 9: case 11: case 16: case 18: return true; } break; case Modules.MnemoViewer: return node.ID == 2 || node.ID == 5 || node.ID == 16; case Modules.MessageReceiver: return node.ID == 2 || node.ID == 5 || node.ID == 8; } return false; }
    /// <summary>
    /// Format, access and SQL-type rows are direct children of a storage, mnemo-storage or archive
    /// module, found by a fixed ID for each module.
    /// </summary>
    public static bool IsFormat(KS.ksNode node) { return IsArhivatorFormat(node) || IsStorageFormat(node) || IsMnemoStorageFormat(node); }
    public static bool IsArhivatorFormat(KS.ksNode node) { return node != null && IsArchiv(node.Parent) && node.ID == 1; }
    public static bool IsStorageFormat(KS.ksNode node) { return node != null && IsStorage(node.Parent) && node.ID == 1; }
    public static bool IsMnemoStorageFormat(KS.ksNode node) { return node != null && IsMnemoStorage(node.Parent) && node.ID == 1; }
    public static bool IsAccess(KS.ksNode node) { return IsArchivAccess(node) || IsStorageAccess(node) || IsMnemoStorageAccess(node); }
    public static bool IsArchivAccess(KS.ksNode node) { return node != null && IsArchiv(node.Parent) && node.ID == 14; }
    public static bool IsStorageAccess(KS.ksNode node) { return node != null && IsStorage(node.Parent) && node.ID == 6; }
    public static bool IsMnemoStorageAccess(KS.ksNode node) { return node != null && IsMnemoStorage(node.Parent) && node.ID == 6; }
    public static bool IsMnemoStorageProtocol(KS.ksNode node) { return node != null && IsMnemoStorage(node.Parent) && node.ID == 7; }
    public static bool IsMnemoViewerStorage(KS.ksNode node) { return node != null && IsMnemoViewer(node.Parent) && node.ID == 12; }
    public static bool IsMnemoViewerArchive(KS.ksNode node) { return node != null && IsMnemoViewer(node.Parent) && node.ID == 13; }
    public static bool IsMessageReceiverArchive(KS.ksNode node) { return node != null && IsMessageReceiver(node.Parent) && node.ID == 13; }
    public static bool IsSqlType(KS.ksNode node) { return IsMnemoStorageSqlType(node) || IsStorageSqlType(node) || IsArchivatorSqlType(node); }
    public static bool IsMnemoStorageSqlType(KS.ksNode node) { return node != null && IsMnemoStorage(node.Parent) && node.ID == 12; }
    public static bool IsStorageSqlType(KS.ksNode node) { return node != null && IsStorage(node.Parent) && node.ID == 12; }
    public static bool IsArchivatorSqlType(KS.ksNode node) { return node != null && IsArchiv(node.Parent) && node.ID == 19; }
    public static bool IsArchivatorCurrentServer(KS.ksNode node) { return node != null && IsArchiv(node.Parent) && node.ID == 17; }


    public static KS.ksNode GetOpcServer(KS.ksNode node)
    {
        // Checks the node itself first, then each ancestor, and returns the nearest OPC server or
        // null.
        for (; node != null; node = node.Parent) if (IsOpcServer(node)) return node;
        return null;
    }
    /// <summary>
    /// Throws on a null node; getModuleAsEnum guards against that before calling it.
    /// </summary>
    public static KS.ksNode getModule(KS.ksNode node)
    {
        // A level-0 node has no module.
        if (node.Level == 0) return null;
        // Climbs to the ancestor at level 1, which holds the modules and the OPC folders under
        // each computer.
        for (; node.Level > 1; node = node.Parent) ;
        // The OPC folder also sits at level 1, so nodes under it report no module.
        return IsOpcFolder(node) ? null : node;
    }
    public static Modules getModuleAsEnum(KS.ksNode node)
    {
        if (node != null) node = getModule(node);
        if (node == null) return Modules.None;
        // The image indices here match the ones the Is… module tests use.
        switch (node.ImageIndex)
        {
            case 26: return Modules.Control;
            case 27: return Modules.FaultRepair;
            case 18: return Modules.MnemoEditor;
            case 25: return Modules.Storage;
            case 12: return Modules.MnemoStorage;
            case 10: return Modules.Translator;
            case 11: return Modules.Retranslator;
            case 13: return Modules.Archivator;
            case 19: return Modules.MnemoViewer;
            case 20: return Modules.GraphicViewer;
            case 21: return Modules.MessageReceiver;
            case 28: return Modules.ManualInput;
            default: return Modules.None;
        }
    }
    /// <summary>
    /// Follows Next from Nodes.First and compares each node's NodeData ID, returning the first
    /// match or null.
    /// </summary>
    public KS.ksNode getNode(ulong ID) { for (KS.ksNode node = Nodes.First; node != null; node = node.Next) if (weldeMexTree.getID(node) == ID) return node; return null; }
    /// <summary>
    /// Casts Data to NodeData, so it throws for a node without NodeData.
    /// </summary>
    public static ulong getID(KS.ksNode node) { return ((NodeData)node.Data).ID; }
    /// <summary>
    /// Prefixes each path element with a slash, then drops the first one: elements A and B give
    /// /A/B, then A/B. An empty path would make Substring(1) throw.
    /// </summary>
    public static string getPath(KS.ksNode node) { string path = ""; foreach (string i in node.GetPath()) path += '/' + i; return path.Substring(1); }
}

}
