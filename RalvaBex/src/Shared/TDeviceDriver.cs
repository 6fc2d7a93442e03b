/*
 * Five device driver kinds, from Ddr_Ftdi at 0 to Ddr_UsbDummy at 4.
 */
using System.Xml.Serialization;

namespace Shared
{
  public enum TDeviceDriver
  {
    Ddr_Ftdi,
    Ddr_Atmel,
    Ddr_LibUsb,
    Ddr_UsbWifi,
    Ddr_UsbDummy
  };
}
