/*
 * Implements IProjectStorage over UDP. Each member packs its arguments into a byte payload and
 * sends it through createRequest with a one-byte request code from 21 to 40, then decodes the
 * reply. createRequest calls the inherited SyncRequest from the self host and port to the storage
 * host and port with Timeout, and passes every reply to checkError before any decoding. Write
 * operations throw a plain Exception when the boolean reply is false.
 */
using System;
using System.IO;
using weldeMex.MnemoStorage;
using weldeMex.ProjectControl;

namespace weldeMex.ProjectStorage
{
   public class ProjectStorageUdpClient : ksUdpClient, IProjectStorage
   {
      #region properties
      private string _storageHost;
      private ushort _storagePort;

      private string _selfHost;
      private ushort _selfPort;

      public string _name;
      public int Timeout { get; set; }
      #endregion

      /// <summary>
      /// Shared zero-length payload for requests that carry no arguments.
      /// </summary>
      private byte[] _emptyBytes = new byte[0];

      public ProjectStorageUdpClient(string name, string storageHost, ushort storagePort, string selfHost, ushort selfPort)
      {
         _name = name;
         _storageHost = storageHost;
         _storagePort = storagePort;
         _selfHost = selfHost;
         _selfPort = selfPort;
         // The self port given to SyncRequest as the sender is also set as InPort.
         InPort = selfPort;
         // Default timeout, passed unchanged to every SyncRequest.
         Timeout = 10;
      }

      #region IProjectStorage Members
      public byte[] getConfig(int id)
      {
         // Requests 21–23 send only the packed id, and checkResult decodes the byte reply.
         return checkResult(createRequest(21, packID(id)));
      }

      public byte[] getHostConfig(int id)
      {
         return checkResult(createRequest(22, packID(id)));
      }

      public byte[] getFile(int id)
      {
         return checkResult(createRequest(23, packID(id)));
      }

      public byte[] getFaultRepair()
      {
         return checkResult(createRequest(24, _emptyBytes));
      }

      public HistoryData getHistory()
      {
         // Reply layout: an Int32 count and that many HistoryItem records, then an Int32 count and
         // that many StructureItem records.
         byte[] bytes = createRequest(25, _emptyBytes);
         HistoryData result = new HistoryData();

         // An empty reply returns a new HistoryData whose arrays were not filled here.
         if(bytes.Length > 0)
         {
            using(MemoryStream memoryStream = new MemoryStream(bytes))
            {
               using(BinaryReader reader = new BinaryReader(memoryStream))
               {
                  result.history = new HistoryItem[readCount(reader)];
                  for(int i = 0; i < result.history.Length; i++)
                  {
                     result.history[i] = HistoryItem.read(reader);
                  }

                  result.structure = new StructureItem[readCount(reader)];
                  for(int i = 0; i < result.structure.Length; i++)
                  {
                     result.structure[i] = StructureItem.read(reader);
                  }
               }
            }
         }         
         return result;
      }

      public FaultRepairItems[] getFaultRepairHistory()
      {
         return FaultRepairItems.readHistory(createRequest(26, _emptyBytes));
      }

      public int getFreeID()
      {
         return getIntResult(createRequest(27, _emptyBytes));
      }

      public int getHostMaxID()
      {
         return getIntResult(createRequest(28, _emptyBytes));
      }

      public DateTime getHostConfigTime(int id)
      {
         return getDateTimeResult(createRequest(29, packID(id)));
      }

      public DateTime getFileTime(int id)
      {
         return getDateTimeResult(createRequest(30, packID(id)));
      }

      public DateTime getFaultRepairTime()
      {
         return getDateTimeResult(createRequest(31, _emptyBytes));
      }

      public void saveConfig(DateTime time, string user, string comment, byte[] config, FileData[] files, ComputerData[] hosts)
      {
         using(MemoryStream memoryStream = new MemoryStream())
         {
            using(BinaryWriter writer = new BinaryWriter(memoryStream))
            {
               // Payload layout: the time as a ToBinary Int64, user and comment as length-prefixed
               // strings, then the config as an Int32 length and its bytes.
               writer.Write(time.ToBinary());
               writer.Write(user);
               writer.Write(comment);

               writer.Write(config.Length);
               writer.Write(config);

               // Files and hosts each start with an Int32 count. Each record writes its own
               // fields, then an Int32 length and its byte block, so the reader must read them in
               // the same order.
               writer.Write(files.Length);
               foreach(FileData data in files)
               {
                  data.write(writer);
                  writer.Write(data.bytes.Length);
                  writer.Write(data.bytes);
               }

               writer.Write(hosts.Length);
               foreach(ComputerData data in hosts)
               {
                  data.write(writer);
                  writer.Write(data.config.Length);
                  writer.Write(data.config);
               }

               // A false reply throws an Exception with no message, so the caller cannot tell the
               // cause from it.
               if(!getBoolResult(createRequest(32, memoryStream.ToArray())))
               {
                  throw new Exception();
               }
            }
         }
      }

      public void saveHost(int id, string host, DateTime time, byte[] bytes)
      {
         using(MemoryStream memoryStream = new MemoryStream())
         {
            using(BinaryWriter writer = new BinaryWriter(memoryStream))
            {
               // Payload layout: the id, the host string, the time as a ToBinary Int64, then an
               // Int32 length and the bytes.
               writer.Write(id);
               writer.Write(host);

               writer.Write(time.ToBinary());
               writer.Write(bytes.Length);
               writer.Write(bytes);

               if(!getBoolResult(createRequest(33, memoryStream.ToArray())))
               {
                  throw new Exception();
               }
            }
         }
      }

      public void saveFaultRepair(FaultRepairItems items)
      {
         // items.toBytes supplies the whole payload for request 34.
         if(!getBoolResult(createRequest(34, items.toBytes())))
         {
            throw new Exception();
         }
      }

      public void trimHistory(int id)
      {
         // Trim and delete both send only the packed id, and they differ only in request code (35
         // and 36).
         if(!getBoolResult(createRequest(35, packID(id))))
         {
            throw new Exception();
         }
      }

      public void deleteHistory(int id)
      {
         if(!getBoolResult(createRequest(36, packID(id))))
         {
            throw new Exception();
         }
      }

      public bool dbExists()
      {
         // Requests 37–39 carry no payload. Only dbExists returns the boolean; create and drop
         // throw on false.
         return getBoolResult(createRequest(37, _emptyBytes));
      }

      public void createDB()
      {
         if(!getBoolResult(createRequest(38, _emptyBytes)))
         {
            throw new Exception();
         }
      }

      public void dropDB()
      {
         if(!getBoolResult(createRequest(39, _emptyBytes)))
         {
            throw new Exception();
         }
      }

      public void copy(IProjectStorage source)
      {
         throw new Exception();
      }

      public bool ping(int id)
      {
         return getBoolResult(createRequest(40, _emptyBytes));
      }
      #endregion

      /// <summary>
      /// Reads an Int32 item count and throws InvalidDataException when it is negative or larger
      /// than the number of unread bytes. The check runs before an array of that size is allocated.
      /// </summary>
      private static int readCount(BinaryReader reader)
      {
         int count = reader.ReadInt32();
         Stream stream = reader.BaseStream;
         if(count < 0 || count > stream.Length - stream.Position)
         {
            throw new InvalidDataException();
         }
         return count;
      }

      private byte[] createRequest(byte request, byte[] bytes)
      {
         // checkError sees the raw reply first, so every caller decodes only replies that passed
         // it.
         byte[] result = SyncRequest(request, bytes, _selfHost, _selfPort, _storageHost, _storagePort, Timeout);
         checkError(result);
         return result;
      }
   }
}
