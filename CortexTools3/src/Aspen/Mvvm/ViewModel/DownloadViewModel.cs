using System.Linq;
using Aspen.Mvvm.Domain;

namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the download view, the start view.
    /// </summary>
    public class DownloadViewModel
    {
        private int multiSelectedDeviceCount;

        /// <summary>
        /// Gets the collected reader marked as selected, else null.
        /// </summary>
        public CodeDevice CurrentDevice => CodeDeviceFactory.GetDeviceCollection.Values.FirstOrDefault(device => device.IsSelected);

        /// <summary>
        /// Gets or sets the number of readers selected in the list; setting it unmarks every reader.
        /// </summary>
        public int MultiSelectedDeviceCount
        {
            get => multiSelectedDeviceCount;
            set
            {
                multiSelectedDeviceCount = value;
                foreach (var device in CodeDeviceFactory.GetDeviceCollection.Values)
                {
                    device.IsSelected = false;
                }
            }
        }
    }
}
