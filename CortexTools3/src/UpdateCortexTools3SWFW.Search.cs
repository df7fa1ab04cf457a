using System;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;

namespace CortexTools3
{
    public partial class UpdateCortexTools3SWFW
    {
        /// <summary>
        /// Searches the update server for a software version above the running one, else for the
        /// latest firmware of the model, and fills VersionNumber, URL and LocalFilePath with it.
        /// </summary>
        /// <param name="modelName">Name of the reader model.</param>
        /// <returns>bool: true when an update was found.</returns>
        public async Task<bool> SearchForUpdateAsync(string modelName)
        {
            try
            {
                var serverAddress = ResourceLibrary.AppSettings.Default.UpdateServerAddress;
                if (string.IsNullOrEmpty(serverAddress))
                {
                    return false;
                }

                // the listings lie under the address, so it must end with a slash
                var baseAddress = new Uri(serverAddress.EndsWith("/") ? serverAddress : serverAddress + "/");
                var curVersion = Assembly.GetExecutingAssembly().GetName().Version;
                string version;
                string url;
                using (var httpClient = new HttpClient())
                {
                    _swAssetListing = await ReadAssetListing<SoftwareAssetList>(httpClient, new Uri(baseAddress, "software.json"));
                    var softwareAsset = GetLatestVersionSoftwareAssest(_swAssetListing);
                    if (softwareAsset != null && softwareAsset.VersionNumber > curVersion)
                    {
                        version = softwareAsset.version;
                        url = softwareAsset.url;
                    }
                    else
                    {
                        // the model's firmware listing is read only when no software update is found
                        _fwAssetListing = await ReadAssetListing<FirmwareAssetList>(httpClient, new Uri(baseAddress, "firmware/" + modelName + ".json"));
                        var firmwareAsset = GetLatestVersionFirmwareAsset(_fwAssetListing, modelName, curVersion);
                        if (firmwareAsset == null)
                        {
                            return false;
                        }

                        version = firmwareAsset.version;
                        url = firmwareAsset.url;
                    }
                }

                var fileUri = new Uri(baseAddress, url);
                var localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CortexTools3");
                Directory.CreateDirectory(localFolder);

                VersionNumber = version;
                URL = fileUri.AbsoluteUri;
                LocalFilePath = Path.Combine(localFolder, Path.GetFileName(fileUri.LocalPath));

                return true;
            }
            catch (Exception ex)
            {
                AnalyticsHelper.AnalyticsHelper.TrackCrash(ex);

                return false;
            }
        }

        /// <summary>
        /// Reads an asset listing, {"results":[{"name","version","url","size"}]}.
        /// </summary>
        /// <param name="httpClient">The HTTP client.</param>
        /// <param name="listingUri">The listing's address.</param>
        /// <returns>The listing.</returns>
        private static async Task<T> ReadAssetListing<T>(HttpClient httpClient, Uri listingUri)
        {
            using (var listingStream = await httpClient.GetStreamAsync(listingUri))
            {
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(listingStream);
            }
        }
    }
}
