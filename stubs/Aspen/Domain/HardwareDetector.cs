// Stand-in for the Aspen reader device layer: no reader hardware here. The COM ports are the
// machine's own; the readers come from devices.txt (see CodeDeviceFactory).
using System;
using System.Collections.Generic;
using System.IO.Ports;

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
        /// Gets the names of the serial ports found by the last UpdateComPorts.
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
        /// Reads the serial ports and the readers again, then raises HardwareChanged.
        /// </summary>
        public void UpdateComPorts()
        {
            CommInterfaces = SerialPort.GetPortNames();
            CodeDeviceFactory.ReadDevicesFile();
            HardwareChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
