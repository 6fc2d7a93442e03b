using System;
using Thrift;
using Thrift.Protocol;

namespace ThriftDataServerManager
{
  /// <summary>
  /// The message handling shared by the clients and processors of DataServerManagerService and
  /// DataServerClientService: a call is a message holding the args struct, its reply a message
  /// holding the result struct, or a TApplicationException when the call failed.
  /// </summary>
  internal static class ServiceCalls
  {
    internal static void Call(TProtocol iprot, TProtocol oprot, string name, int seqid, TBase args, TBase result)
    {
      oprot.WriteMessageBegin(new TMessage(name, TMessageType.Call, seqid));
      args.Write(oprot);
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();

      TMessage msg = iprot.ReadMessageBegin();
      if (msg.Type == TMessageType.Exception)
      {
        TApplicationException x = TApplicationException.Read(iprot);
        iprot.ReadMessageEnd();
        throw x;
      }
      result.Read(iprot);
      iprot.ReadMessageEnd();
    }

    internal static T Success<T>(string name, T success) where T : class
    {
      if (success == null)
      {
        throw new TApplicationException(TApplicationException.ExceptionType.MissingResult, name + " failed: unknown result");
      }
      return success;
    }

    /// <summary>
    /// Serves one call: newArgs gives the args struct for a method name (null if unknown), call
    /// runs the handler and gives the result struct. A handler exception goes back to the caller.
    /// </summary>
    internal static bool Process(TProtocol iprot, TProtocol oprot, Func<string, TBase> newArgs, Func<string, TBase, TBase> call)
    {
      TMessage msg = iprot.ReadMessageBegin();
      TBase args = newArgs(msg.Name);
      if (args == null)
      {
        TProtocolUtil.Skip(iprot, TType.Struct);
        iprot.ReadMessageEnd();
        WriteException(oprot, msg, new TApplicationException(TApplicationException.ExceptionType.UnknownMethod, "Invalid method name: '" + msg.Name + "'"));
        return true;
      }
      args.Read(iprot);
      iprot.ReadMessageEnd();
      TBase result;
      try
      {
        result = call(msg.Name, args);
      }
      catch (Exception ex)
      {
        WriteException(oprot, msg, new TApplicationException(TApplicationException.ExceptionType.InternalError, ex.Message));
        return true;
      }
      oprot.WriteMessageBegin(new TMessage(msg.Name, TMessageType.Reply, msg.SeqID));
      result.Write(oprot);
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
      return true;
    }

    private static void WriteException(TProtocol oprot, TMessage msg, TApplicationException x)
    {
      oprot.WriteMessageBegin(new TMessage(msg.Name, TMessageType.Exception, msg.SeqID));
      x.Write(oprot);
      oprot.WriteMessageEnd();
      oprot.Transport.Flush();
    }
  }

  /// <summary>
  /// The args of a method without parameters and the result of a void method: a struct with no
  /// fields.
  /// </summary>
  internal class EmptyStruct : TBase
  {
    public void Read(TProtocol iprot)
    {
      TProtocolUtil.Skip(iprot, TType.Struct);
    }

    public void Write(TProtocol oprot)
    {
      oprot.WriteStructBegin(new TStruct("EmptyStruct"));
      oprot.WriteFieldStop();
      oprot.WriteStructEnd();
    }
  }
}
