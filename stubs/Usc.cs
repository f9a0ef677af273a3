// Stand-in for the Pololu USB SDK (Pololu.UsbWrapper, Pololu.Usc), which no registry serves,
// and for the Maestro servo controller it drives. It holds only the members the player calls.
// The connected controllers are the serial numbers listed, comma-separated, in the environment
// variable MAESTRO_SERIALS; each target is written to standard output instead of the device.
using System;
using System.Collections.Generic;

namespace Pololu.UsbWrapper
{
    public class DeviceListItem
    {
        public string serialNumber;
    }
}

namespace Pololu.Usc
{
    using Pololu.UsbWrapper;

    public class Usc : IDisposable
    {
        readonly DeviceListItem device;

        public Usc(DeviceListItem device)
        {
            this.device = device;
        }

        public static List<DeviceListItem> getConnectedDevices()
        {
            List<DeviceListItem> list = new List<DeviceListItem>();
            string serials = Environment.GetEnvironmentVariable("MAESTRO_SERIALS") ?? "";
            foreach (string serial in serials.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                list.Add(new DeviceListItem { serialNumber = serial.Trim() });
            return list;
        }

        public void setTarget(byte servo, ushort value)
        {
            Console.WriteLine("#" + device.serialNumber + " servo " + servo + " target " + value);
        }

        public void Dispose()
        {
        }
    }
}
