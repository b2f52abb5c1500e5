/*
 * Supplies tree nodes from the file system. A node's path is built by joining the texts of its
 * ancestors, and GetNodeChildren lists the subdirectories of that path (files, in FileDm). The
 * listing is cached so that the InitChild calls that follow can name each child in order. GetPath
 * lets a handler rewrite each level of the path; GetPathError reports a path that is missing or
 * cannot be listed.
 */
using System.IO;

namespace weldeMex.KS
{
  public class DirDm : DataMan
  {
    public event NodeGetPathEventHandler GetPath;
    public event NodeGetPathEventHandler GetPathError;

    /// <summary>
    /// Recursive: a root "C:" with a child "Win" gives "C:" plus a separator plus "Win". A root
    /// that already ends in a separator gets no second one. GetPath runs at each level, so its
    /// rewrite also feeds the paths of descendants.
    /// </summary>
    public string GetNodePath(ksNode node)
    {
      string path = "";

      ksNode parent = node._getParent();
      if(parent != null)
      {
        path = GetNodePath(parent);
        if(path != null && path != "" && path[path.Length - 1] != Path.DirectorySeparatorChar)
          path += Path.DirectorySeparatorChar;
      }

      path += node.text;

      if(GetPath != null)
      {
        NodeGetPathEventArgs ev = new NodeGetPathEventArgs(node, path);
        GetPath(node, ev);
        path = ev.Path;
      }

      return path;
    }

    protected virtual FileSystemInfo[] GetInfo(DirectoryInfo di)
    {
      return di.GetDirectories();
    }

    /// <summary>
    /// State shared by the two methods below: GetNodeChildren refills it, and each following
    /// InitChild call takes the next entry.
    /// </summary>
    FileSystemInfo[] dirs;
    int current;

    public override int GetNodeChildren(ksNode node)
    {
      dirs = null;
      current = -1;

      string path = GetNodePath(node);

      DirectoryInfo di = new DirectoryInfo(path);
      // A listing that throws, for example on access denied, falls through to GetPathError and
      // yields zero children.
      if(di.Exists)
        try { dirs = GetInfo(di); return dirs.Length; }
        catch {}

      if(GetPathError != null)
        GetPathError(this, new NodeGetPathEventArgs(node, path));

      return 0;
    }

    public override bool InitChild(ksNode child, object obj)
    {
      // current starts at -1, so the first call after GetNodeChildren takes index 0.
      FileSystemInfo fi = dirs[++current];
      child.Text = fi.Name;
      return base.InitChild(child, fi);
    }
  }

  public class FileDm : DirDm
  {
    protected override FileSystemInfo[] GetInfo(DirectoryInfo di)
    {
      return di.GetFiles();
    }
  }

  public class NodeGetPathEventArgs : NodeEventArgs
  {
    public string Path;

    public NodeGetPathEventArgs(ksNode node, string path)
      : base(node)
    {
      this.Path = path;
    }
  }
}
