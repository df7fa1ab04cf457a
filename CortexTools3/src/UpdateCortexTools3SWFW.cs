/*
 * Holds the settings for one update download (version text, source URL, local target path) and
 * picks the newest firmware or software entry from the listings kept in the nested asset classes.
 * Firmware selection sorts entries by parsed version. For two model families it first filters them
 * by file extension, depending on whether the device's current version is below a cut-off.
 * DownloadUpdatesFromServer streams URL into LocalFilePath and reports the outcome only as a bool,
 * showing and tracking any exception instead of throwing.
 */
using CortexTools3.AnalyticsHelper;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Windows;


namespace CortexTools3
{
    public partial class UpdateCortexTools3SWFW
    {
        /// <summary>
        /// URL and LocalFilePath must be set before DownloadUpdatesFromServer is called; an empty
        /// URL makes it return false.
        /// </summary>
        public string VersionNumber = string.Empty;

        public string URL = string.Empty;

        public string LocalFilePath = string.Empty;

        private FirmwareAssetList _fwAssetListing = new FirmwareAssetList();

        private SoftwareAssetList _swAssetListing = new SoftwareAssetList();

        public UpdateCortexTools3SWFW()
        {
        }

        /// <summary>
        /// Gets the latest <paramref name="firmwareAssetListing" /> version firmware asset.
        /// </summary>
        /// <param name="firmwareAssetListing">The firmware asset list.</param>
        /// <param name="modelName">Name of the model.</param>
        /// <param name="curVersion">Current Cortex Version</param>
        /// <returns>FirmwareAsset.</returns>
        private static FirmwareAsset GetLatestVersionFirmwareAsset(FirmwareAssetList firmwareAssetListing, string modelName, Version curVersion)
        {
            FirmwareAsset firmwareAsset;

            // Contains is case-sensitive, and the CR950 check comes first, so a name holding both
            // markers takes this branch.
            if (modelName.Contains("CR950"))
            {
                // check version - version 2.0.8 split out CR950 firmware
                var versionToCheck = new Version().ParseOrDefault("2.0.8");

                // Below 2.0.8 only .bin URLs are kept, and from 2.0.8 on only .crvfw URLs. After
                // an ascending sort, LastOrDefault gives the highest version, or null if nothing
                // matches. For example, curVersion 2.0.7 with a 2.0.5 .bin entry and a 2.1.0
                // .crvfw entry yields the 2.0.5 entry.
                firmwareAsset = curVersion.CompareTo(versionToCheck) < 0 ?
                    firmwareAssetListing.results.Where(x => x.url.Contains(".bin")).OrderBy(x => x.VersionNumber).ToList()
                    .LastOrDefault() :
                    firmwareAssetListing.results.Where(x => x.url.Contains(".crvfw")).OrderBy(x => x.VersionNumber).ToList()
                    .LastOrDefault();
            }
            else if (modelName.Contains("CR8200"))
            {
                // check version - such that CR8200 firmware be determined
                var versionToCheck = new Version().ParseOrDefault("1.12.2");

                // Same rule, with 1.12.2 as the cut-off.
                firmwareAsset = curVersion.CompareTo(versionToCheck) < 0 ?
                    firmwareAssetListing.results.Where(x => x.url.Contains(".bin")).OrderBy(x => x.VersionNumber).ToList()
                    .LastOrDefault() :
                    firmwareAssetListing.results.Where(x => x.url.Contains(".crvfw")).OrderBy(x => x.VersionNumber).ToList()
                    .LastOrDefault();
            }
            else
            {
                // Other models skip the extension filter and take the highest-versioned entry of
                // any kind; an empty list gives null.
                firmwareAsset = firmwareAssetListing.results.OrderBy(x => x.VersionNumber).ToList().LastOrDefault();
            }

            return firmwareAsset;
        }

        /// <summary>
        /// Gets the latest version software asset.
        /// </summary>
        /// <param name="softwareAssetList">The software asset list.</param>
        /// <returns>SoftwareAsset.</returns>
        static SoftwareAsset GetLatestVersionSoftwareAssest(SoftwareAssetList softwareAssetList)
        {
            // Returns the first entry in listed order, with no sorting, or null for an empty list.
            return softwareAssetList.results.ToList().FirstOrDefault();

        }

        /// <summary>
        /// Downloads the updates from the Cortex Server.
        /// </summary>
        /// <returns>bool.</returns>
        public async System.Threading.Tasks.Task<bool> DownloadUpdatesFromServer()
        {
            try
            {
                // RelativeOrAbsolute lets a relative string pass here; GetAsync on a client
                // without a base address then throws, which ends in the catch below.
                if (string.IsNullOrEmpty(URL) || !Uri.IsWellFormedUriString(URL, UriKind.RelativeOrAbsolute))
                {
                    return false;
                }

                // ResponseHeadersRead returns as soon as the headers arrive, so the body is
                // streamed to disk rather than buffered in memory first.
                using (HttpClient httpClient = new HttpClient())
                using (var fileDlResponse = await httpClient.GetAsync(URL, HttpCompletionOption.ResponseHeadersRead))
                {
                    if (!fileDlResponse.IsSuccessStatusCode)
                    {
                        // A non-success status is turned into an exception so it reaches the same
                        // tracking and message box as network errors.
                        throw new Exception(string.Format("Update file {0} : {1}  Response = {2}", Path.GetFileName(URL), fileDlResponse.StatusCode, fileDlResponse));
                    }

                    // now read the actual response
                    using (var streamToReadFrom = await fileDlResponse.Content.ReadAsStreamAsync())
                    {
                        // FileMode.Create truncates any existing file at LocalFilePath or creates
                        // a new one.
                        using (Stream streamToWriteTo = File.Open(LocalFilePath, FileMode.Create))
                        {
                            await streamToReadFrom.CopyToAsync(streamToWriteTo);

                            return true;
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // Every failure, including the status check above, is sent to analytics, shown to
                // the user and turned into false, so callers see only the bool.
                AnalyticsHelper.AnalyticsHelper.TrackCrash(ex);

                MessageBox.Show(ex.Message + " DownloadUpdatesFromServer");

                return false;
            }
        }
    }
}
