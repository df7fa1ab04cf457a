// Stand-in for the Aspen reader device layer: no reader hardware here.
namespace Aspen.Mvvm.Domain
{
    /// <summary>
    /// A barcode reader.
    /// </summary>
    public class CodeDevice
    {
        /// <summary>
        /// Gets the device name; empty for a reader seen only as its VCOM port.
        /// </summary>
        public string DeviceName { get; internal set; } = "";

        /// <summary>
        /// Gets the model name.
        /// </summary>
        public string ModelName { get; internal set; } = "";

        /// <summary>
        /// Gets "ModelName DeviceName", the reader's key in the device collection.
        /// </summary>
        public string DeviceInfo
        {
            get { return (ModelName + " " + DeviceName).Trim(); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the reader is selected.
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// Gets or sets the mode the reader is connected in.
        /// </summary>
        public CommMode ActualCommMode { get; set; }
    }
}
