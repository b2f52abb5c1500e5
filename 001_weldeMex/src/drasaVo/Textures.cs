/*
 * Holds a list of Texture objects by passing the standard list operations to a private List, and
 * adds duplicate-aware insertion, binary serialization, deep cloning and disposal. AddTexture
 * relies on Find, which compares with Texture.IsEqual rather than by reference, so equal textures
 * share one index. Write emits a count followed by each texture, and Read consumes that same
 * layout, appending to whatever is already in the list. Dispose disposes every element and then
 * empties the list.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace weldeMex.drasaVo
  {
  public class Textures : IList<Texture>, IDisposable, ICloneable
    {
    //Implement interfaces to emulate List<>
    List<Texture> _list = new List<Texture>();

    // General tag, can be used for delegation
    public object Tag { get; set; }


    #region Emulate List

    public int Count
      {
      get { return _list.Count; }
      }

    public bool IsReadOnly
      {
      get { return false; }
      }

    public void Add(Texture item)
      {
      _list.Add(item);
      }

    public void Clear()
      {
      _list.Clear();
      }

    public bool Contains(Texture item)
      {
      return _list.Contains(item);
      }

    public void CopyTo(Texture[] array, int arrayIndex)
      {
      _list.CopyTo(array, arrayIndex);
      }

    public int IndexOf(Texture texture)
      {
      return _list.IndexOf(texture);
      }

    public void Insert(int index, Texture texture)
      {
      _list.Insert(index, texture);
      }

    public void RemoveAt(int index)
      {
      _list.RemoveAt(index);
      }

    public bool Remove(Texture item)
      {
      return _list.Remove(item);
      }

    public IEnumerator<Texture> GetEnumerator()
      {
      foreach (Texture texture in _list)
        yield return texture;
      }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
      {
      return GetEnumerator();
      }

    public void Dispose()
      {
      // Each texture is disposed before Clear, so afterwards the list holds no disposed textures.
      foreach (Texture texture in this)
        texture.Dispose();
      Clear();
      }

    public Texture this[int index]
      {
      get { return _list[index]; }
      set { _list[index] = value; }
      }

    public void AddRange(Texture[] textures)
      {
      _list.AddRange(textures);
      }

    public Texture[] ToArray()
      {
      return _list.ToArray();
      }
    #endregion


    /// <summary>
    /// Searches for a matching texture and returns it.
    /// </summary>
    /// <param name="texture"></param>
    /// <returns></returns>
    public Texture Find(Texture texture)
      {
      foreach (Texture t in _list)
        {
        // Returns the first match in list order, or null when the list is empty or nothing
        // matches.
        if (t.IsEqual(texture))
          return t;
        }
      return null;
      }


    /// <summary>
    /// Adds a texture if it is not already in the list
    /// </summary>
    /// <param name="texture"></param>
    /// <returns></returns>
    public int AddTexture(Texture texture)
      {
      Texture t = Find(texture);

      if (t != null)
        {
        // The found instance comes from the list itself, so IndexOf locates it under default
        // equality.
        return _list.IndexOf(t);
        }
      else
        {
        Add(texture);
        // The texture was just appended, so its index is Count - 1; with 3 textures already
        // stored, it returns 3.
        return Count - 1;
        }
      }

    /// <summary>
    /// Write my self
    /// </summary>
    /// <param name="writer"></param>
    public void Write(BinaryWriter writer)
      {
      // A 32-bit count prefix that Read consumes with ReadInt32.
      writer.Write(Count);  // Textures

      foreach (Texture texture in this)
        texture.Write(writer);
      }

    /// <summary>
    /// Read self
    /// </summary>
    /// <param name="reader"></param>
    public void Read(BinaryReader reader)
      {
      int cnt = reader.ReadInt32();
      // The post-decrement loop runs cnt times, and a zero or negative count reads nothing. Each
      // texture is added before it is read, so if a read throws, that entry stays in the list.
      while (cnt-- > 0)
        {
        Texture texture = new Texture();
        Add(texture);
        texture.Read(reader);
        }
      }

    public object Clone()
      {
      Textures clone = new Textures();

      // Each element is cloned, so the copy shares no textures with this list; Tag is not copied.
      foreach (Texture texture in _list)
        clone.Add((Texture)texture.Clone());

      return clone;
      }
    }
  }
