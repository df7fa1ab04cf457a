// Stand-in for the Aspen reader device layer: no reader hardware here.
using Aspen.Mvvm.Domain;
using System.Linq;

namespace Aspen.Mvvm.Device
{
    /// <summary>
    /// Answers questions about the collected readers.
    /// </summary>
    public class DefaultDeviceFactory
    {
        /// <summary>
        /// Counts the collected readers connected as USB keyboard.
        /// </summary>
        /// <returns>The number of UsbKeyboard readers.</returns>
        public int GetFakeItemsCommModeUSBKeyboardCount()
        {
            return CodeDeviceFactory.GetDeviceCollection.Values.Count(device => device.ActualCommMode == CommMode.UsbKeyboard);
        }
    }
}
