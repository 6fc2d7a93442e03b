/*
 * Holds two Thrift struct classes, DeviceInfo with thirteen identity and connection fields and
 * DeviceStatus with three state fields, each able to read itself from and write itself to a Thrift
 * protocol. Every property setter marks a flag in the class's public Isset struct, and those flags
 * decide which fields Write emits and ToString prints. Read walks the incoming fields until a Stop
 * marker, matching each by numeric ID and expected wire type and assigning through the setters, so
 * every field it accepts is flagged. Both Read and Write bracket their work with the protocol's
 * recursion-depth counter, released in a finally block.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using System.Runtime.CompilerServices;
using Thrift;
using Thrift.Collections;
using Thrift.Protocol;
using Thrift.Transport;
using NLog;

namespace ThriftDataServerManager
{
  /// <summary>
  /// container of parameters of an IviDevice
  /// </summary>
  [Serializable]
  public class DeviceInfo : TBase
  {
    /// <summary>
    /// Backing fields carry no presence information of their own; only assignment through the
    /// matching property sets the flag that makes Write and ToString include the value, so setting
    /// a field directly here would leave it out of the output.
    /// </summary>
    private string _SerialNumber;
    private string _DataServerIP;
    private int _DataServerPort;
    private Shared.TDeviceDriver _DriverClass;
    private Shared.TDeviceDriver _DriverType;
    private int _SlotId;
    private int _RackId;
    private string _SerialNumberDataSecure;
    private string _SerialNumberPIP;
    private string _Description;
    private int _Pid;
    private int _Vid;
    private string _DisplaySerialNumber;

    /// <summary>
    /// A public field of struct type, so callers can clear a single flag in place, for example
    /// __isset.Pid = false, to drop that field from Write and ToString without changing its stored
    /// value.
    /// </summary>
    public Isset __isset;
    [Serializable]
    public struct Isset
    {
      public bool SerialNumber;
      public bool DataServerIP;
      public bool DataServerPort;
      public bool DriverClass;
      public bool DriverType;
      public bool SlotId;
      public bool RackId;
      public bool SerialNumberDataSecure;
      public bool SerialNumberPIP;
      public bool Description;
      public bool Pid;
      public bool Vid;
      public bool DisplaySerialNumber;
    }

    public string SerialNumber
    {
      get
      {
        return _SerialNumber;
      }
      // The flag is set even when the value is null; Write and ToString still skip a null string,
      // so a null serial number is never emitted even though it counts as set.
      set
      {
        __isset.SerialNumber = true;
        this._SerialNumber = value;
      }
    }

    public string DataServerIP
    {
      get
      {
        return _DataServerIP;
      }
      set
      {
        __isset.DataServerIP = true;
        this._DataServerIP = value;
      }
    }

    public int DataServerPort
    {
      get
      {
        return _DataServerPort;
      }
      // An int has no null state, so the flag alone separates an explicit 0 from the default 0:
      // only after this setter runs does Write emit DataServerPort.
      set
      {
        __isset.DataServerPort = true;
        this._DataServerPort = value;
      }
    }

    /// <summary>
    /// 
    /// <seealso cref="Shared.TDeviceDriver"/>
    /// </summary>
    public Shared.TDeviceDriver DriverClass
    {
      get
      {
        return _DriverClass;
      }
      // Read fills this by casting the received int straight to the enum, and C# does not check
      // that cast, so a number with no named member is stored and later written back unchanged.
      set
      {
        __isset.DriverClass = true;
        this._DriverClass = value;
      }
    }

    /// <summary>
    /// 
    /// <seealso cref="Shared.TDeviceDriver"/>
    /// </summary>
    public Shared.TDeviceDriver DriverType
    {
      get
      {
        return _DriverType;
      }
      set
      {
        __isset.DriverType = true;
        this._DriverType = value;
      }
    }

    public int SlotId
    {
      get
      {
        return _SlotId;
      }
      set
      {
        __isset.SlotId = true;
        this._SlotId = value;
      }
    }

    public int RackId
    {
      get
      {
        return _RackId;
      }
      set
      {
        __isset.RackId = true;
        this._RackId = value;
      }
    }

    /// <summary>
    /// Serialnumber without ending -FSx
    /// </summary>
    public string SerialNumberDataSecure
    {
      get
      {
        return _SerialNumberDataSecure;
      }
      set
      {
        __isset.SerialNumberDataSecure = true;
        this._SerialNumberDataSecure = value;
      }
    }

    public string SerialNumberPIP
    {
      get
      {
        return _SerialNumberPIP;
      }
      set
      {
        __isset.SerialNumberPIP = true;
        this._SerialNumberPIP = value;
      }
    }

    /// <summary>
    /// Ixleto sdk device description
    /// </summary>
    public string Description
    {
      get
      {
        return _Description;
      }
      set
      {
        __isset.Description = true;
        this._Description = value;
      }
    }

    public int Pid
    {
      get
      {
        return _Pid;
      }
      set
      {
        __isset.Pid = true;
        this._Pid = value;
      }
    }

    public int Vid
    {
      get
      {
        return _Vid;
      }
      set
      {
        __isset.Vid = true;
        this._Vid = value;
      }
    }

    /// <summary>
    /// Serialnumber with channel e.g.&lt;SERIAL-REV&gt;-FSx
    /// </summary>
    public string DisplaySerialNumber
    {
      get
      {
        return _DisplaySerialNumber;
      }
      set
      {
        __isset.DisplaySerialNumber = true;
        this._DisplaySerialNumber = value;
      }
    }


    /// <summary>
    /// Leaves every field at its default and every flag false, so writing a fresh instance produces
    /// an empty struct holding only the Stop marker.
    /// </summary>
    public DeviceInfo()
    {
    }

    /// <summary>
    /// Reads into the existing instance without clearing it first, so fields absent from the input
    /// keep their earlier values and flags, and reusing one object for several reads merges them.
    /// IDs 1 to 13 map to the properties in declaration order.
    /// </summary>
    public void Read(TProtocol iprot)
    {
      // Lets the protocol count nesting depth so it can enforce its limit; the matching decrement
      // sits in finally so an exception while reading still restores the count.
      iprot.IncrementRecursionDepth();
      try
      {
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          // A Stop field ends the struct and carries no ID or value, so the loop must exit before
          // the switch looks at field.ID.
          if (field.Type == Thrift.Protocol.TType.Stop)
          {
            break;
          }
          switch (field.ID)
          {
            case 1:
              // The wire type must match as well as the ID: a field 1 that arrives as I32 is
              // skipped rather than read, leaving SerialNumber and its flag as they were.
              if (field.Type == Thrift.Protocol.TType.String)
              {
                SerialNumber = iprot.ReadString();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == Thrift.Protocol.TType.String)
              {
                DataServerIP = iprot.ReadString();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                DataServerPort = iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 4:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                DriverClass = (Shared.TDeviceDriver)iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 5:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                DriverType = (Shared.TDeviceDriver)iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 6:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                SlotId = iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 7:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                RackId = iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 8:
              if (field.Type == Thrift.Protocol.TType.String)
              {
                SerialNumberDataSecure = iprot.ReadString();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 9:
              if (field.Type == Thrift.Protocol.TType.String)
              {
                SerialNumberPIP = iprot.ReadString();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 10:
              if (field.Type == Thrift.Protocol.TType.String)
              {
                Description = iprot.ReadString();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 11:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                Pid = iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 12:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                Vid = iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 13:
              if (field.Type == Thrift.Protocol.TType.String)
              {
                DisplaySerialNumber = iprot.ReadString();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            // Any ID outside 1 to 13 is consumed according to its declared type, which keeps the
            // reader positioned at the start of the next field.
            default:
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          // Called for every field, whether it was read or skipped, so each ReadFieldBegin is
          // paired with an end.
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Emits only flagged fields, strings additionally only when non-null, in ascending ID order 1
    /// to 13, then a Stop field; a reader such as Read relies on that Stop to leave its loop.
    /// </summary>
    public void Write(TProtocol oprot)
    {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("DeviceInfo");
        oprot.WriteStructBegin(struc);
        // One TField instance is reused: each block overwrites Name, Type and ID before
        // WriteFieldBegin, so none of the three may be left out when adding a field.
        TField field = new TField();
        if (SerialNumber != null && __isset.SerialNumber)
        {
          field.Name = "SerialNumber";
          field.Type = Thrift.Protocol.TType.String;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(SerialNumber);
          oprot.WriteFieldEnd();
        }
        if (DataServerIP != null && __isset.DataServerIP)
        {
          field.Name = "DataServerIP";
          field.Type = Thrift.Protocol.TType.String;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(DataServerIP);
          oprot.WriteFieldEnd();
        }
        if (__isset.DataServerPort)
        {
          field.Name = "DataServerPort";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(DataServerPort);
          oprot.WriteFieldEnd();
        }
        if (__isset.DriverClass)
        {
          field.Name = "DriverClass";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 4;
          oprot.WriteFieldBegin(field);
          // Enums go out as their underlying int, mirroring the cast in Read, so DriverClass
          // round-trips by number rather than by name.
          oprot.WriteI32((int)DriverClass);
          oprot.WriteFieldEnd();
        }
        if (__isset.DriverType)
        {
          field.Name = "DriverType";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 5;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)DriverType);
          oprot.WriteFieldEnd();
        }
        if (__isset.SlotId)
        {
          field.Name = "SlotId";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 6;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(SlotId);
          oprot.WriteFieldEnd();
        }
        if (__isset.RackId)
        {
          field.Name = "RackId";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 7;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(RackId);
          oprot.WriteFieldEnd();
        }
        if (SerialNumberDataSecure != null && __isset.SerialNumberDataSecure)
        {
          field.Name = "SerialNumberDataSecure";
          field.Type = Thrift.Protocol.TType.String;
          field.ID = 8;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(SerialNumberDataSecure);
          oprot.WriteFieldEnd();
        }
        if (SerialNumberPIP != null && __isset.SerialNumberPIP)
        {
          field.Name = "SerialNumberPIP";
          field.Type = Thrift.Protocol.TType.String;
          field.ID = 9;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(SerialNumberPIP);
          oprot.WriteFieldEnd();
        }
        if (Description != null && __isset.Description)
        {
          field.Name = "Description";
          field.Type = Thrift.Protocol.TType.String;
          field.ID = 10;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(Description);
          oprot.WriteFieldEnd();
        }
        if (__isset.Pid)
        {
          field.Name = "Pid";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 11;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(Pid);
          oprot.WriteFieldEnd();
        }
        if (__isset.Vid)
        {
          field.Name = "Vid";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 12;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32(Vid);
          oprot.WriteFieldEnd();
        }
        if (DisplaySerialNumber != null && __isset.DisplaySerialNumber)
        {
          field.Name = "DisplaySerialNumber";
          field.Type = Thrift.Protocol.TType.String;
          field.ID = 13;
          oprot.WriteFieldBegin(field);
          oprot.WriteString(DisplaySerialNumber);
          oprot.WriteFieldEnd();
        }
        // Without this marker a reader would keep reading past the struct's last field.
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Builds a one-line summary from the same presence checks as Write; __first suppresses the
    /// separator before the first printed field. With only Pid = 3 and Vid = 4 set the result is
    /// DeviceInfo(Pid: 3, Vid: 4), and with nothing set it is DeviceInfo().
    /// </summary>
    public override string ToString()
    {
      StringBuilder __sb = new StringBuilder("DeviceInfo(");
      bool __first = true;
      if (SerialNumber != null && __isset.SerialNumber)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("SerialNumber: ");
        __sb.Append(SerialNumber);
      }
      if (DataServerIP != null && __isset.DataServerIP)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("DataServerIP: ");
        __sb.Append(DataServerIP);
      }
      if (__isset.DataServerPort)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("DataServerPort: ");
        __sb.Append(DataServerPort);
      }
      if (__isset.DriverClass)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("DriverClass: ");
        // StringBuilder.Append(object) uses the enum's ToString, which prints the member name or,
        // for a value with no named member, the number.
        __sb.Append(DriverClass);
      }
      if (__isset.DriverType)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("DriverType: ");
        __sb.Append(DriverType);
      }
      if (__isset.SlotId)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("SlotId: ");
        __sb.Append(SlotId);
      }
      if (__isset.RackId)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("RackId: ");
        __sb.Append(RackId);
      }
      if (SerialNumberDataSecure != null && __isset.SerialNumberDataSecure)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("SerialNumberDataSecure: ");
        __sb.Append(SerialNumberDataSecure);
      }
      if (SerialNumberPIP != null && __isset.SerialNumberPIP)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("SerialNumberPIP: ");
        __sb.Append(SerialNumberPIP);
      }
      if (Description != null && __isset.Description)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Description: ");
        __sb.Append(Description);
      }
      if (__isset.Pid)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Pid: ");
        __sb.Append(Pid);
      }
      if (__isset.Vid)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Vid: ");
        __sb.Append(Vid);
      }
      if (DisplaySerialNumber != null && __isset.DisplaySerialNumber)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("DisplaySerialNumber: ");
        __sb.Append(DisplaySerialNumber);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

  /// <summary>
  /// container of parameters of an IviDevice
  /// </summary>
  [Serializable]
  public class DeviceStatus : TBase
  {
    /// <summary>
    /// Follows the same presence rules as DeviceInfo; its backing fields and flags use lower-case
    /// names for connection and measuring, matching the names Write puts on the wire, while the
    /// properties are capitalized.
    /// </summary>
    private ConnectionStatus _connection;
    private bool _measuring;
    private bool _IsBatchMode;

    public Isset __isset;
    [Serializable]
    public struct Isset
    {
      public bool connection;
      public bool measuring;
      public bool IsBatchMode;
    }

    public ConnectionStatus Connection
    {
      get
      {
        return _connection;
      }
      set
      {
        // Flag names differ in case from the properties, so code touching __isset directly must
        // use __isset.connection and __isset.measuring.
        __isset.connection = true;
        this._connection = value;
      }
    }

    public bool Measuring
    {
      get
      {
        return _measuring;
      }
      // Because the flag is separate from the value, an explicitly set false is still written and
      // printed, while an unset Measuring is omitted even though it also reads as false.
      set
      {
        __isset.measuring = true;
        this._measuring = value;
      }
    }

    public bool IsBatchMode
    {
      get
      {
        return _IsBatchMode;
      }
      set
      {
        __isset.IsBatchMode = true;
        this._IsBatchMode = value;
      }
    }


    public DeviceStatus()
    {
    }

    public void Read(TProtocol iprot)
    {
      iprot.IncrementRecursionDepth();
      try
      {
        TField field;
        iprot.ReadStructBegin();
        while (true)
        {
          field = iprot.ReadFieldBegin();
          if (field.Type == Thrift.Protocol.TType.Stop)
          {
            break;
          }
          switch (field.ID)
          {
            case 1:
              if (field.Type == Thrift.Protocol.TType.I32)
              {
                Connection = (ConnectionStatus)iprot.ReadI32();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 2:
              if (field.Type == Thrift.Protocol.TType.Bool)
              {
                Measuring = iprot.ReadBool();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            case 3:
              if (field.Type == Thrift.Protocol.TType.Bool)
              {
                IsBatchMode = iprot.ReadBool();
              }
              else
              {
                TProtocolUtil.Skip(iprot, field.Type);
              }
              break;
            default:
              TProtocolUtil.Skip(iprot, field.Type);
              break;
          }
          iprot.ReadFieldEnd();
        }
        iprot.ReadStructEnd();
      }
      finally
      {
        iprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Writes at most three fields in ID order, each only when flagged, then Stop; with no property
    /// ever set the output is just the empty struct.
    /// </summary>
    public void Write(TProtocol oprot)
    {
      oprot.IncrementRecursionDepth();
      try
      {
        TStruct struc = new TStruct("DeviceStatus");
        oprot.WriteStructBegin(struc);
        TField field = new TField();
        if (__isset.connection)
        {
          field.Name = "connection";
          field.Type = Thrift.Protocol.TType.I32;
          field.ID = 1;
          oprot.WriteFieldBegin(field);
          oprot.WriteI32((int)Connection);
          oprot.WriteFieldEnd();
        }
        if (__isset.measuring)
        {
          field.Name = "measuring";
          field.Type = Thrift.Protocol.TType.Bool;
          field.ID = 2;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(Measuring);
          oprot.WriteFieldEnd();
        }
        if (__isset.IsBatchMode)
        {
          field.Name = "IsBatchMode";
          field.Type = Thrift.Protocol.TType.Bool;
          field.ID = 3;
          oprot.WriteFieldBegin(field);
          oprot.WriteBool(IsBatchMode);
          oprot.WriteFieldEnd();
        }
        oprot.WriteFieldStop();
        oprot.WriteStructEnd();
      }
      finally
      {
        oprot.DecrementRecursionDepth();
      }
    }

    /// <summary>
    /// Labels use the capitalized property names, unlike the wire names in Write. With Measuring
    /// set to false and nothing else set the result is DeviceStatus(Measuring: False), since
    /// StringBuilder prints a bool as True or False.
    /// </summary>
    public override string ToString()
    {
      StringBuilder __sb = new StringBuilder("DeviceStatus(");
      bool __first = true;
      if (__isset.connection)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Connection: ");
        __sb.Append(Connection);
      }
      if (__isset.measuring)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("Measuring: ");
        __sb.Append(Measuring);
      }
      if (__isset.IsBatchMode)
      {
        if (!__first) { __sb.Append(", "); }
        __first = false;
        __sb.Append("IsBatchMode: ");
        __sb.Append(IsBatchMode);
      }
      __sb.Append(")");
      return __sb.ToString();
    }

  }

}
