/*
 * Defines the callback service that a client of the device manager serves. A Client sends the four
 * notifications, and a Processor receives them and forwards each one to an Iface implementation.
 * Each method has its own args struct: the Client writes it, and the Processor's NewArgs creates
 * an empty one by method name so it can be read. All four methods are void, so every exchange
 * answers with an EmptyStruct. Each args struct reads fields until the Stop marker, fills those
 * whose id and wire type match, skips the rest, and leaves out null references when writing.
 */
using Thrift;
using Thrift.Protocol;

namespace ThriftDataServerManager
{
  /// <summary>
  /// The service a client of the device manager serves on 127.0.0.1:port after RegisterAsClient(port),
  /// for the manager's callbacks:
  /// void NotifyDeviceStatusChanged(1: string serialNumber, 2: DeviceStatus status),
  /// void NotifyMeasurementAdded(1: string serialNumber, 2: string fileName, 3: i32 id),
  /// void NotifyDeviceAdded(1: DeviceInfo deviceInfo, 2: DeviceStatus deviceStatus),
  /// void NotifyDeviceRemoved(1: string serialNumber).
  /// </summary>
  public partial class DataServerClientService
  {
    public interface Iface
    {
      void NotifyDeviceStatusChanged(string serialNumber, DeviceStatus status);
      /// <summary>
      /// fileName is relative to the measurement path, id is the measurement_id in that file.
      /// </summary>
      void NotifyMeasurementAdded(string serialNumber, string fileName, int id);
      void NotifyDeviceAdded(DeviceInfo deviceInfo, DeviceStatus deviceStatus);
      void NotifyDeviceRemoved(string serialNumber);
    }

    /// <summary>
    /// Calling side: each method packs its parameters into the matching args struct. It hands that
    /// struct to ServiceCalls.Call together with the method name, a new sequence id and an
    /// EmptyStruct to read the void reply into.
    /// </summary>
    public class Client : Iface
    {
      private readonly TProtocol iprot_;
      private readonly TProtocol oprot_;
      /// <summary>
      /// Counts calls on this instance. Because of the pre-increment, the first call sends id 1,
      /// the second 2, and so on.
      /// </summary>
      private int seqid_;

      /// <summary>
      /// For a transport where one protocol object both reads and writes.
      /// </summary>
      public Client(TProtocol prot) : this(prot, prot)
      {
      }

      public Client(TProtocol iprot, TProtocol oprot)
      {
        iprot_ = iprot;
        oprot_ = oprot;
      }

      public void NotifyDeviceStatusChanged(string serialNumber, DeviceStatus status)
      {
        ServiceCalls.Call(iprot_, oprot_, "NotifyDeviceStatusChanged", ++seqid_, new NotifyDeviceStatusChanged_args { SerialNumber = serialNumber, Status = status }, new EmptyStruct());
      }

      public void NotifyMeasurementAdded(string serialNumber, string fileName, int id)
      {
        ServiceCalls.Call(iprot_, oprot_, "NotifyMeasurementAdded", ++seqid_, new NotifyMeasurementAdded_args { SerialNumber = serialNumber, FileName = fileName, Id = id }, new EmptyStruct());
      }

      public void NotifyDeviceAdded(DeviceInfo deviceInfo, DeviceStatus deviceStatus)
      {
        ServiceCalls.Call(iprot_, oprot_, "NotifyDeviceAdded", ++seqid_, new NotifyDeviceAdded_args { DeviceInfo = deviceInfo, DeviceStatus = deviceStatus }, new EmptyStruct());
      }

      public void NotifyDeviceRemoved(string serialNumber)
      {
        ServiceCalls.Call(iprot_, oprot_, "NotifyDeviceRemoved", ++seqid_, new NotifyDeviceRemoved_args { SerialNumber = serialNumber }, new EmptyStruct());
      }
    }

    /// <summary>
    /// Receiving side: ServiceCalls.Process is given NewArgs, which builds the args struct for an
    /// incoming name, and Call, which runs it against iface_.
    /// </summary>
    public class Processor : TProcessor
    {
      private readonly Iface iface_;

      public Processor(Iface iface)
      {
        iface_ = iface;
      }

      public bool Process(TProtocol iprot, TProtocol oprot)
      {
        return ServiceCalls.Process(iprot, oprot, NewArgs, Call);
      }

      /// <summary>
      /// Returns a blank args struct for one of the four method names, and null for any other name.
      /// </summary>
      private static TBase NewArgs(string name)
      {
        switch (name)
        {
          case "NotifyDeviceStatusChanged":
            return new NotifyDeviceStatusChanged_args();
          case "NotifyMeasurementAdded":
            return new NotifyMeasurementAdded_args();
          case "NotifyDeviceAdded":
            return new NotifyDeviceAdded_args();
          case "NotifyDeviceRemoved":
            return new NotifyDeviceRemoved_args();
          default:
            return null;
        }
      }

      /// <summary>
      /// Dispatches on the runtime type of the args that NewArgs built, so the name parameter is
      /// not read. An args object of any other type runs nothing.
      /// </summary>
      private TBase Call(string name, TBase args)
      {
        switch (args)
        {
          case NotifyDeviceStatusChanged_args a:
            iface_.NotifyDeviceStatusChanged(a.SerialNumber, a.Status);
            break;
          case NotifyMeasurementAdded_args a:
            iface_.NotifyMeasurementAdded(a.SerialNumber, a.FileName, a.Id);
            break;
          case NotifyDeviceAdded_args a:
            iface_.NotifyDeviceAdded(a.DeviceInfo, a.DeviceStatus);
            break;
          case NotifyDeviceRemoved_args a:
            iface_.NotifyDeviceRemoved(a.SerialNumber);
            break;
        }
        // Every method here is void, so the reply is always an empty struct.
        return new EmptyStruct();
      }
    }

    public class NotifyDeviceStatusChanged_args : TBase
    {
      public string SerialNumber;
      public DeviceStatus Status;

      /// <summary>
      /// Reads fields in any order until the Stop field. A field is taken only when both its id and
      /// its wire type match; for example, a field 1 sent as I32 is skipped rather than read as the
      /// serial number.
      /// </summary>
      public void Read(TProtocol iprot)
      {
        iprot.ReadStructBegin();
        while (true)
        {
          TField field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop)
          {
            break;
          }
          if (field.ID == 1 && field.Type == TType.String)
          {
            SerialNumber = iprot.ReadString();
          }
          else if (field.ID == 2 && field.Type == TType.Struct)
          {
            // A fresh DeviceStatus is created and reads itself from the same protocol as a nested
            // struct.
            Status = new DeviceStatus();
            Status.Read(iprot);
          }
          else
          {
            // Skip consumes the value of the unmatched field, so the next ReadFieldBegin starts at
            // the following field.
            TProtocolUtil.Skip(iprot, field.Type);
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      /// <summary>
      /// A null SerialNumber or Status is left out, so the reader keeps null for that member.
      /// </summary>
      public void Write(TProtocol oprot)
      {
        oprot.WriteStructBegin(new TStruct("NotifyDeviceStatusChanged_args"));
        if (SerialNumber != null)
        {
          oprot.WriteFieldBegin(new TField("serialNumber", TType.String, 1));
          oprot.WriteString(SerialNumber);
          oprot.WriteFieldEnd();
        }
        if (Status != null)
        {
          oprot.WriteFieldBegin(new TField("status", TType.Struct, 2));
          Status.Write(oprot);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }

    /// <summary>
    /// Carries the id as a plain int next to two strings, so its read and write differ from the
    /// other args in how field 3 is handled.
    /// </summary>
    public class NotifyMeasurementAdded_args : TBase
    {
      public string SerialNumber;
      public string FileName;
      public int Id;

      public void Read(TProtocol iprot)
      {
        iprot.ReadStructBegin();
        while (true)
        {
          TField field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop)
          {
            break;
          }
          if (field.ID == 1 && field.Type == TType.String)
          {
            SerialNumber = iprot.ReadString();
          }
          else if (field.ID == 2 && field.Type == TType.String)
          {
            FileName = iprot.ReadString();
          }
          else if (field.ID == 3 && field.Type == TType.I32)
          {
            Id = iprot.ReadI32();
          }
          else
          {
            TProtocolUtil.Skip(iprot, field.Type);
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      public void Write(TProtocol oprot)
      {
        oprot.WriteStructBegin(new TStruct("NotifyMeasurementAdded_args"));
        if (SerialNumber != null)
        {
          oprot.WriteFieldBegin(new TField("serialNumber", TType.String, 1));
          oprot.WriteString(SerialNumber);
          oprot.WriteFieldEnd();
        }
        if (FileName != null)
        {
          oprot.WriteFieldBegin(new TField("fileName", TType.String, 2));
          oprot.WriteString(FileName);
          oprot.WriteFieldEnd();
        }
        // Id is written every time. If a sender omits field 3, Read above leaves Id at 0.
        oprot.WriteFieldBegin(new TField("id", TType.I32, 3));
        oprot.WriteI32(Id);
        oprot.WriteFieldEnd();
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }

    public class NotifyDeviceAdded_args : TBase
    {
      public DeviceInfo DeviceInfo;
      public DeviceStatus DeviceStatus;

      public void Read(TProtocol iprot)
      {
        iprot.ReadStructBegin();
        while (true)
        {
          TField field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop)
          {
            break;
          }
          if (field.ID == 1 && field.Type == TType.Struct)
          {
            // Each nested struct is a new instance filled by its own Read, so no values from an
            // earlier read carry over.
            DeviceInfo = new DeviceInfo();
            DeviceInfo.Read(iprot);
          }
          else if (field.ID == 2 && field.Type == TType.Struct)
          {
            DeviceStatus = new DeviceStatus();
            DeviceStatus.Read(iprot);
          }
          else
          {
            TProtocolUtil.Skip(iprot, field.Type);
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      public void Write(TProtocol oprot)
      {
        oprot.WriteStructBegin(new TStruct("NotifyDeviceAdded_args"));
        if (DeviceInfo != null)
        {
          oprot.WriteFieldBegin(new TField("deviceInfo", TType.Struct, 1));
          DeviceInfo.Write(oprot);
          oprot.WriteFieldEnd();
        }
        if (DeviceStatus != null)
        {
          oprot.WriteFieldBegin(new TField("deviceStatus", TType.Struct, 2));
          DeviceStatus.Write(oprot);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }

    /// <summary>
    /// Follows the same read and write pattern as the other args, with the serial number as its
    /// only field.
    /// </summary>
    public class NotifyDeviceRemoved_args : TBase
    {
      public string SerialNumber;

      public void Read(TProtocol iprot)
      {
        iprot.ReadStructBegin();
        while (true)
        {
          TField field = iprot.ReadFieldBegin();
          if (field.Type == TType.Stop)
          {
            break;
          }
          if (field.ID == 1 && field.Type == TType.String)
          {
            SerialNumber = iprot.ReadString();
          }
          else
          {
            TProtocolUtil.Skip(iprot, field.Type);
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }

      public void Write(TProtocol oprot)
      {
        oprot.WriteStructBegin(new TStruct("NotifyDeviceRemoved_args"));
        // With a null SerialNumber, only the Stop field is written.
        if (SerialNumber != null)
        {
          oprot.WriteFieldBegin(new TField("serialNumber", TType.String, 1));
          oprot.WriteString(SerialNumber);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }
  }
}
