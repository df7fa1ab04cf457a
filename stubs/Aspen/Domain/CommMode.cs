// Stand-in for the Aspen reader device layer: no reader hardware here.
namespace Aspen.Mvvm.Domain
{
    /// <summary>
    /// How a reader is connected.
    /// </summary>
    public enum CommMode
    {
        UsbKeyboard,
        UsbBulk,
        Vcom
    }
}
