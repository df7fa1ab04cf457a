using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Aspen.Mvvm.Domain;
using CortexTools3;

namespace Aspen.Mvvm.ViewModel
{
    /// <summary>
    /// View model of the main menu: the update options and the VCOM items of the COM Ports menu.
    /// </summary>
    public class MainMenuViewModel
    {
        /// <summary>
        /// Raised by the main window on every main menu click.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MainMenuViewModel));

        private static readonly UpdateCortexTools3SWFW update = new UpdateCortexTools3SWFW();
        private static bool automaticallySearchForFirmware;
        private static bool backgroundDownload;
        private static bool updateDownloaded;

        /// <summary>
        /// The "VCOM &lt;ModelName&gt;" items added to the COM Ports menu.
        /// </summary>
        private readonly List<MenuItem> vcomMenuItems = new List<MenuItem>();
        private bool enableVcomModemMenu;

        /// <summary>
        /// Gets the command that stores the "Automatically check for updates" option; when checked
        /// it searches for an update of the reader selected in the list and downloads it when the
        /// background option is on.
        /// </summary>
        public static ICommand OptionsAutomaticallySearchForFirmware { get; } = new RelayCommand(async isChecked =>
        {
            automaticallySearchForFirmware = (bool)isChecked;
            if (automaticallySearchForFirmware && await update.SearchForUpdateAsync(CodeDeviceViewModel.DownloadViewModel.CurrentDevice?.ModelName))
            {
                updateDownloaded = false;
                await DownloadFoundUpdate();
            }
        });

        /// <summary>
        /// Gets the command that stores the "Download updates in the background" option; when
        /// checked it downloads an update found earlier.
        /// </summary>
        public static ICommand OptionsBGDownloadCTFW { get; } = new RelayCommand(async isChecked =>
        {
            backgroundDownload = (bool)isChecked;
            await DownloadFoundUpdate();
        });

        /// <summary>
        /// Gets or sets a value indicating whether the VCOM items are enabled.
        /// </summary>
        public bool EnableVcomModemMenu
        {
            get => enableVcomModemMenu;
            set
            {
                enableVcomModemMenu = value;
                foreach (var menuItem in vcomMenuItems)
                {
                    menuItem.IsEnabled = value;
                }
            }
        }

        /// <summary>
        /// Asks the commands to query their state again.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public void ExecuteChangedHandler(object sender, RoutedEventArgs e)
        {
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Adds to the COM Ports menu a "VCOM &lt;ModelName&gt;" item for each model with a reader seen
        /// only as its VCOM port (no device name) that has none yet.
        /// </summary>
        /// <param name="sender">The menu item clicked.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        public void HandleAddingDataContextMenuItems(object sender, ref RoutedEventArgs e)
        {
            if (!(sender is MenuItem comPortMenu) || comPortMenu.Name != "ComPortMenu")
            {
                return;
            }

            var modelNames = CodeDeviceFactory.GetDeviceCollection.Values.Where(device => string.IsNullOrEmpty(device.DeviceName)).Select(device => device.ModelName).Where(modelName => !string.IsNullOrEmpty(modelName)).Distinct();
            foreach (var header in modelNames.Select(modelName => "VCOM " + modelName).ToList())
            {
                if (comPortMenu.Items.OfType<MenuItem>().Any(menuItem => Equals(menuItem.Header, header)))
                {
                    continue;
                }

                var vcomMenuItem = new MenuItem { Header = header };
                comPortMenu.Items.Add(vcomMenuItem);
                vcomMenuItems.Add(vcomMenuItem);
            }
        }

        /// <summary>
        /// Downloads the update found last while the background option is on and it is not downloaded yet.
        /// </summary>
        private static async Task DownloadFoundUpdate()
        {
            if (backgroundDownload && !updateDownloaded)
            {
                updateDownloaded = await update.DownloadUpdatesFromServer();
            }
        }
    }
}
