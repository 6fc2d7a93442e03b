/*
 * Three connection states: DISCONNECTED at 0, CONNECTED at 1 and TERMINATED at 2.
 */
namespace ThriftDataServerManager
{
  public enum ConnectionStatus
  {
    DISCONNECTED,
    CONNECTED,
    TERMINATED
  }
}
