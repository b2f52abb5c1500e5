/*
 * Records work sessions as a binary log and reads it back as a list of Ranges, one per session.
 * Each record is a 4-byte marker (0 opens a session, 1 closes it) followed by an 8-byte
 * DateTime.ToBinary value, so each record is 12 bytes. The file-backed subclass appends one record
 * per start or end call and can load the whole log into the list. correctSessionsIfNecessary
 * closes a log whose last record is an unclosed start, stamping it with the newest write time
 * found in a given directory. LazyDays holds the whole calendar days lying strictly between one
 * session's end and the next one's start.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace weldeMex.Archivator
{
  public class WorkSessions: List<Range>
  {
    /// <summary>
    /// Filled only by the array constructor, so it stays null after the parameterless constructor,
    /// read or readFromBytes.
    /// </summary>
    public List<DateTime> LazyDays {get; private set; } 

    public WorkSessions() { }
    public WorkSessions(Range[] ranges) { AddRange(ranges); getArchivatorLazyDays(); }

    public virtual void read() { }
    public virtual void writeSessionStart(DateTime time) { writeSessionTime(ON, time); }
    public virtual void writeSessionEnd() { writeSessionTime(OFF, DateTime.Now); }
    /// <summary>
    /// The base version throws, so correctSessionsIfNecessary needs a subclass that overrides this
    /// and getRecentTime.
    /// </summary>
    public virtual int readLast() { throw new Exception("Not implemented"); }

    /// <summary>
    /// Appends an OFF record only when the last marker is ON and getRecentTime finds a time other
    /// than MinValue, then returns true; in every other case nothing is written and it returns
    /// false.
    /// </summary>
    public virtual bool correctSessionsIfNecessary()
    {
      int last = readLast();
      if (last == ON)
      {
        DateTime recentTime = getRecentTime();
        if (recentTime != DateTime.MinValue)
        {
          writeSessionTime(OFF, recentTime);
          return true;
        }
      }
      return false;
    }

    protected const int ON = 0;
    protected const int OFF = 1;

    /// <summary>
    /// Each range is written as an ON record with min and an OFF record with max, matching the
    /// layout that readFromBytes and readLast parse.
    /// </summary>
    public byte[] ToBytes()
    {
      using (var mem = new MemoryStream())
      using (BinaryWriter writer = new BinaryWriter(mem))
      {
        foreach (Range r in this)
        {
          writer.Write(ON);
          writer.Write(r.min.ToBinary());
          writer.Write(OFF);
          writer.Write(r.max.ToBinary());
        }
        return mem.ToArray();
      }
    }

    public void readFromBytes(byte[] bytes)
    {
      Clear();
      using (MemoryStream mem = new MemoryStream(bytes))
      using (BinaryReader reader = new BinaryReader(mem))
      {
        // This initial value is only touched if the data starts with an OFF record; that range is
        // never added to the list.
        Range r = new Range(DateTime.MinValue, DateTime.MaxValue);
        while (mem.Position < mem.Length)
        {
          int onOff = reader.ReadInt32();
          switch (onOff)
          {
            case ON:
              // max starts at MaxValue, so a start record with no following OFF leaves the session
              // open-ended.
              r = new Range(DateTime.MaxValue, DateTime.MaxValue);
              r.min = DateTime.FromBinary(reader.ReadInt64());
              Add(r);
              break;
            case OFF:
              // An OFF record sets max on the range made by the most recent ON record.
              r.max = DateTime.FromBinary(reader.ReadInt64());
              break;
          }
        }
      }
    }

    protected virtual void writeSessionTime(int i, DateTime time) { }

    protected virtual DateTime getRecentTime() { throw new Exception(); }

    /// <summary>
    /// For sessions ending on day 1 and starting again on day 4, the inner loop runs from day 2
    /// while before day 4, adding days 2 and 3. Sessions on the same or adjacent days add nothing.
    /// Ranges are taken in list order.
    /// </summary>
    private void getArchivatorLazyDays()
    {
      LazyDays = new List<DateTime>();
      for (int i = 0; i < Count - 1; i++)
      {
        DateTime currentSessionEnd = this[i].max;
        DateTime nextSessionStart = this[i + 1].min;
        for (DateTime day = currentSessionEnd.Date.AddDays(1); day < nextSessionStart.Date; day = day.AddDays(1))
          LazyDays.Add(day);
      }
    }
  }

  public class FileWorkSessions: WorkSessions
  {
    private string _fileName;
    private string _dir;
    private string _lastDir;

    public FileWorkSessions(string fileName, string lastDir)
    {
      _fileName = fileName;
      _dir = Path.GetDirectoryName(fileName);
      _lastDir = lastDir;
    }

    /// <summary>
    /// Any read or parse failure is swallowed; since readFromBytes clears first, the list then
    /// holds only the ranges parsed before the failure.
    /// </summary>
    public override void read()
    {
      if (File.Exists(_fileName))
      {
        try
        {
          byte[] bytes = File.ReadAllBytes(_fileName);
          readFromBytes(bytes);
        }
        catch { }
      }
    }

    public override int readLast()
    {
      // If file containing work sessions does not exist then we treat it as if system was always working 
      // If value for reading is OFF - work sessions are correct and nothing to do with them
      // If value for reading is ON - we should try to find the recent write time in data files
      if (File.Exists(_fileName))
      {
        // -1 is returned for an empty file, which correctSessionsIfNecessary treats as neither ON
        // nor OFF.
        int value = -1;
        DateTime time = DateTime.MinValue;
        byte[] bytes = File.ReadAllBytes(_fileName);
        using (MemoryStream mem = new MemoryStream(bytes))
        using (BinaryReader reader = new BinaryReader(mem))
        {
          try
          {
            while (mem.Position < mem.Length)
            {
              // The marker is assigned before its time is read, so a trailing marker without its
              // 8-byte time is still returned as the last value.
              value = reader.ReadInt32();
              time = DateTime.FromBinary(reader.ReadInt64());
            }
          }
          catch { }
        }
        return value;
      }
      return OFF;
    }

    protected override void writeSessionTime(int i, DateTime time)
    {
      // Each call opens the file, appends one 12-byte record and closes it again; OpenOrCreate
      // creates the file on first use.
      FileMode mode = File.Exists(_fileName) ? FileMode.Append : FileMode.OpenOrCreate;
      using (FileStream fileStream = new FileStream(_fileName, mode, FileAccess.Write))
      using (BinaryWriter writer = new BinaryWriter(fileStream))
      {
        writer.Write(i);
        writer.Write(time.ToBinary());
      }
    }

    /// <summary>
    /// Takes the newest last-write time among files directly in _lastDir, without subdirectories.
    /// It returns MinValue when _lastDir is null or holds no files, so no OFF record gets written.
    /// </summary>
    protected override DateTime getRecentTime()
    {
      DateTime time = DateTime.MinValue;
      if (_lastDir != null)
      {
        string[] files = Directory.GetFiles(_lastDir);
        foreach (string file in files)
        {
          DateTime writeTime = File.GetLastWriteTime(file);
          if (time < writeTime)
            time = writeTime;
        }
      }
      return time;
    }
  }
}
