// Stand-in for the Aspen reader device layer: no reader hardware here, and it knows none of the
// machine's ports. The readers come from devices.txt (see CodeDeviceFactory); the communication
// interfaces are those of the readers connected as Vcom, so without devices.txt there are none.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aspen.Mvvm.Domain
{
    /// <summary>
    /// Detects the communication interfaces and readers, and tells when they change.
    /// </summary>
    public class HardwareDetector
    {
        /// <summary>
        /// Raised after the interfaces or readers have changed.
        /// </summary>
        public static event EventHandler HardwareChanged;

        /// <summary>
        /// Gets the interfaces found by the last UpdateComPorts: the DeviceInfo of each reader connected as Vcom.
        /// </summary>
        public static IReadOnlyList<string> CommInterfaces { get; private set; } = new string[0];

        /// <summary>
        /// Switches the current reader between VCOM and USB bulk: Vcom becomes UsbBulk, any other
        /// mode becomes Vcom. Does nothing without a current reader.
        /// </summary>
        public void ResetModemFromVcomBulk()
        {
            var device = CurrentDeviceSingleton.Single;
            if (device == null)
            {
                return;
            }

            device.ActualCommMode = device.ActualCommMode == CommMode.Vcom ? CommMode.UsbBulk : CommMode.Vcom;
            HardwareChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads the readers and their interfaces again, then raises HardwareChanged.
        /// </summary>
        public void UpdateComPorts()
        {
            CodeDeviceFactory.ReadDevicesFile();
            CommInterfaces = CodeDeviceFactory.GetDeviceCollection.Values.Where(device => device.ActualCommMode == CommMode.Vcom).Select(device => device.DeviceInfo).ToList();
            HardwareChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
