/*
 * Defines the device manager's own service. A Client asks the manager for the device list, one
 * device's status and the measurement folder, and registers or deregisters a callback port. A
 * Processor serves the same calls from an Iface implementation. Calls that return a value read a
 * result struct whose single field has id 0. The calls without parameters send an EmptyStruct, and
 * the two port calls share Port_args. Processor.Call picks the Iface method by name and casts the
 * args that NewArgs made for that name.
 */
using System.Collections.Generic;
using Thrift;
using Thrift.Protocol;

namespace ThriftDataServerManager
{
  /// <summary>
  /// The service of the device manager (GarteniaDSM, localhost:9090):
  /// list&lt;DeviceInfo&gt; GetAllDevices(), DeviceStatus GetDeviceStatus(1: string serialNumber),
  /// string GetMeasurementPath(), void RegisterAsClient(1: i32 port), void DeRegisterAsClient(1: i32 port).
  /// </summary>
  public partial class DataServerManagerService
  {
    public interface Iface
    {
      List<DeviceInfo> GetAllDevices();
      DeviceStatus GetDeviceStatus(string serialNumber);
      /// <summary>
      /// The measurement folder, ending with a path separator.
      /// </summary>
      string GetMeasurementPath();
      /// <summary>
      /// The caller serves DataServerClientService on 127.0.0.1:port and gets the device events there.
      /// </summary>
      void RegisterAsClient(int port);
      void DeRegisterAsClient(int port);
    }

    /// <summary>
    /// Each call uses a fresh result struct that ServiceCalls.Call fills from the reply. The value
    /// methods then hand its Success field and the method name to ServiceCalls.Success and return
    /// what it gives back.
    /// </summary>
    public class Client : Iface
    {
      private readonly TProtocol iprot_;
      private readonly TProtocol oprot_;
      /// <summary>
      /// Pre-incremented on each call, so this client numbers its calls 1, 2, 3 and so on.
      /// </summary>
      private int seqid_;

      public Client(TProtocol prot) : this(prot, prot)
      {
      }

      public Client(TProtocol iprot, TProtocol oprot)
      {
        iprot_ = iprot;
        oprot_ = oprot;
      }

      public List<DeviceInfo> GetAllDevices()
      {
        GetAllDevices_result result = new GetAllDevices_result();
        // GetAllDevices has no parameters, so an EmptyStruct is sent as its args.
        ServiceCalls.Call(iprot_, oprot_, "GetAllDevices", ++seqid_, new EmptyStruct(), result);
        return ServiceCalls.Success("GetAllDevices", result.Success);
      }

      public DeviceStatus GetDeviceStatus(string serialNumber)
      {
        GetDeviceStatus_result result = new GetDeviceStatus_result();
        ServiceCalls.Call(iprot_, oprot_, "GetDeviceStatus", ++seqid_, new GetDeviceStatus_args { SerialNumber = serialNumber }, result);
        return ServiceCalls.Success("GetDeviceStatus", result.Success);
      }

      public string GetMeasurementPath()
      {
        GetMeasurementPath_result result = new GetMeasurementPath_result();
        ServiceCalls.Call(iprot_, oprot_, "GetMeasurementPath", ++seqid_, new EmptyStruct(), result);
        return ServiceCalls.Success("GetMeasurementPath", result.Success);
      }

      public void RegisterAsClient(int port)
      {
        // Register and deregister differ only in the method name. Both send the port as Port_args
        // field 1 and read an empty reply.
        ServiceCalls.Call(iprot_, oprot_, "RegisterAsClient", ++seqid_, new Port_args { Port = port }, new EmptyStruct());
      }

      public void DeRegisterAsClient(int port)
      {
        ServiceCalls.Call(iprot_, oprot_, "DeRegisterAsClient", ++seqid_, new Port_args { Port = port }, new EmptyStruct());
      }
    }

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
      /// Maps a method name to the blank struct its arguments are read into: EmptyStruct for the
      /// two calls without parameters, Port_args for both port calls, and null for any other name.
      /// </summary>
      private static TBase NewArgs(string name)
      {
        switch (name)
        {
          case "GetAllDevices":
          case "GetMeasurementPath":
            return new EmptyStruct();
          case "GetDeviceStatus":
            return new GetDeviceStatus_args();
          case "RegisterAsClient":
          case "DeRegisterAsClient":
            return new Port_args();
          default:
            return null;
        }
      }

      /// <summary>
      /// Unlike the callback processor, this one dispatches on the name. The casts rely on NewArgs
      /// having made the matching type for that name.
      /// </summary>
      private TBase Call(string name, TBase args)
      {
        switch (name)
        {
          case "GetAllDevices":
            // Value calls wrap the Iface return in their result struct, so it is written as field
            // 0.
            return new GetAllDevices_result { Success = iface_.GetAllDevices() };
          case "GetDeviceStatus":
            return new GetDeviceStatus_result { Success = iface_.GetDeviceStatus(((GetDeviceStatus_args)args).SerialNumber) };
          case "GetMeasurementPath":
            return new GetMeasurementPath_result { Success = iface_.GetMeasurementPath() };
          case "RegisterAsClient":
            iface_.RegisterAsClient(((Port_args)args).Port);
            return new EmptyStruct();
          // The default branch serves DeRegisterAsClient, the one name NewArgs accepts that has no
          // case above.
          default:
            iface_.DeRegisterAsClient(((Port_args)args).Port);
            return new EmptyStruct();
        }
      }
    }

    public class GetDeviceStatus_args : TBase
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
        oprot.WriteStructBegin(new TStruct("GetDeviceStatus_args"));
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

    /// <summary>
    /// The args of RegisterAsClient and DeRegisterAsClient.
    /// </summary>
    public class Port_args : TBase
    {
      /// <summary>
      /// Written every time, so a port of 0 is still sent. A reader that finds no I32 field 1 keeps
      /// 0.
      /// </summary>
      public int Port;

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
          if (field.ID == 1 && field.Type == TType.I32)
          {
            Port = iprot.ReadI32();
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
        oprot.WriteStructBegin(new TStruct("Port_args"));
        oprot.WriteFieldBegin(new TField("port", TType.I32, 1));
        oprot.WriteI32(Port);
        oprot.WriteFieldEnd();
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }

    /// <summary>
    /// Success is a list of DeviceInfo structs, written with its count first and read back element
    /// by element.
    /// </summary>
    public class GetAllDevices_result : TBase
    {
      public List<DeviceInfo> Success;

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
          if (field.ID == 0 && field.Type == TType.List)
          {
            // The count in the list header sets both the capacity and the number of DeviceInfo
            // structs read. For example, a count of 3 reads three structs and then the list end.
            TList list = iprot.ReadListBegin();
            Success = new List<DeviceInfo>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
              DeviceInfo elem = new DeviceInfo();
              elem.Read(iprot);
              Success.Add(elem);
            }
            iprot.ReadListEnd();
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
        oprot.WriteStructBegin(new TStruct("GetAllDevices_result"));
        // A null list is omitted entirely, so the reading side ends with Success null rather than
        // an empty list.
        if (Success != null)
        {
          oprot.WriteFieldBegin(new TField("success", TType.List, 0));
          oprot.WriteListBegin(new TList(TType.Struct, Success.Count));
          foreach (DeviceInfo elem in Success)
          {
            elem.Write(oprot);
          }
          oprot.WriteListEnd();
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }

    public class GetDeviceStatus_result : TBase
    {
      public DeviceStatus Success;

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
          if (field.ID == 0 && field.Type == TType.Struct)
          {
            Success = new DeviceStatus();
            Success.Read(iprot);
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
        oprot.WriteStructBegin(new TStruct("GetDeviceStatus_result"));
        // A null status is left out, and the reader's Success then stays null.
        if (Success != null)
        {
          oprot.WriteFieldBegin(new TField("success", TType.Struct, 0));
          Success.Write(oprot);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }

    public class GetMeasurementPath_result : TBase
    {
      public string Success;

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
          // The folder string arrives as field 0. If it is absent or has another type, Success
          // stays null.
          if (field.ID == 0 && field.Type == TType.String)
          {
            Success = iprot.ReadString();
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
        oprot.WriteStructBegin(new TStruct("GetMeasurementPath_result"));
        if (Success != null)
        {
          oprot.WriteFieldBegin(new TField("success", TType.String, 0));
          oprot.WriteString(Success);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
    }
  }
}
