/*
 * Tests UpdateCortexTools3SWFW.SearchForUpdateAsync against an HttpListener on the loopback
 * address that answers from a dictionary of JSON listings keyed by request path. The constructor
 * finds a free port, starts the listener and a background Serve loop, and points the
 * UpdateServerAddress setting at it. Dispose closes the listener, which ends the loop, and clears
 * the setting. Each test fills the listings before searching, since unlisted paths answer 404.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using CortexTools3;
using ResourceLibrary;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UpdateCortexTools3SWFW.SearchForUpdateAsync against listings served on the loopback address.
    /// </summary>
    public class UpdateSearchTests : IDisposable
    {
        /// <summary>
        /// Unsorted, with versions that sort wrongly as text, an unreadable version and a file of
        /// another kind at the highest version.
        /// </summary>
        private const string FirmwareListing = @"{""results"":[
            {""name"":""fw"",""version"":""1.10.0"",""url"":""files/fw-1.10.0.bin"",""size"":""1""},
            {""name"":""fw"",""version"":""2.10.0"",""url"":""files/fw-2.10.0.crvfw"",""size"":""1""},
            {""name"":""fw"",""version"":""3.0.0"",""url"":""files/fw-3.0.0.hex"",""size"":""1""},
            {""name"":""fw"",""version"":""1.9.0"",""url"":""files/fw-1.9.0.bin"",""size"":""1""},
            {""name"":""fw"",""version"":""2.2.0"",""url"":""files/fw-2.2.0.crvfw"",""size"":""1""},
            {""name"":""fw"",""version"":""beta"",""url"":""files/fw-beta.bin"",""size"":""1""}]}";

        private readonly HttpListener listener = new HttpListener();
        /// <summary>
        /// Maps absolute request paths to response bodies, read by Serve for each request.
        /// </summary>
        private readonly Dictionary<string, string> listings = new Dictionary<string, string>();
        private readonly string serverAddress;

        public UpdateSearchTests()
        {
            // Port 0 lets the system choose a free port, read before stopping so the HttpListener
            // can bind it.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            serverAddress = "http://127.0.0.1:" + port + "/update";
            // HttpListener prefixes must end with a slash, so every path under /update/ reaches
            // this listener.
            listener.Prefixes.Add(serverAddress + "/");
            listener.Start();
            // Not awaited; the loop runs until Dispose closes the listener.
            Task.Run(Serve);
            // Makes the search under test send its requests to this server.
            AppSettings.Default["UpdateServerAddress"] = serverAddress;
        }

        public void Dispose()
        {
            listener.Close();
            AppSettings.Default["UpdateServerAddress"] = string.Empty;
        }

        [Fact]
        public async Task SearchFillsTheUpdateWithTheFirmwareForTheRunningVersion()
        {
            ServeSoftware("0.9.0");
            listings["/update/firmware/CR950.json"] = FirmwareListing;
            var update = new UpdateCortexTools3SWFW();

            Assert.True(await update.SearchForUpdateAsync("CR950"));

            // the running version 1.0.0 is below 2.0.8, so the CR950 gets the newest .bin
            Assert.Equal("1.10.0", update.VersionNumber);
            // The listing's relative url is joined to the server address.
            Assert.Equal(serverAddress + "/files/fw-1.10.0.bin", update.URL);
            var localFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CortexTools3");
            // The file name from the URL goes under LocalApplicationData\CortexTools3, and the
            // search creates that folder.
            Assert.Equal(Path.Combine(localFolder, "fw-1.10.0.bin"), update.LocalFilePath);
            Assert.True(Directory.Exists(localFolder));
        }

        [Theory]
        [InlineData("1.0.1", "1.0.1")]
        [InlineData("1.0.0.0", "3.0.0")]
        public async Task SoftwareAboveTheRunningVersionGoesBeforeTheFirmware(string softwareVersion, string expectedVersion)
        {
            // Whether this one software version counts as above the running 1.0.0 decides between
            // it and the firmware.
            ServeSoftware(softwareVersion);
            listings["/update/firmware/CR1500.json"] = FirmwareListing;
            var update = new UpdateCortexTools3SWFW();

            Assert.True(await update.SearchForUpdateAsync("CR1500"));

            Assert.Equal(expectedVersion, update.VersionNumber);
        }

        [Fact]
        public async Task SoftwareAboveTheRunningVersionIsFoundForAModelWithNoFirmwareListing()
        {
            // CR2600's firmware request gets 404, yet the newer software still gives a found
            // update.
            ServeSoftware("9.1.0");
            var update = new UpdateCortexTools3SWFW();

            Assert.True(await update.SearchForUpdateAsync("CR2600"));

            Assert.Equal("9.1.0", update.VersionNumber);
        }

        [Fact]
        public async Task ListingThatCannotBeReadGivesNoUpdate()
        {
            ServeSoftware("0.9.0");
            var update = new UpdateCortexTools3SWFW();

            // Software 0.9.0 is below the running version and the firmware request gets 404, so
            // the search fails and leaves all three fields empty.
            Assert.False(await update.SearchForUpdateAsync("CR950"));

            Assert.Equal(string.Empty, update.VersionNumber);
            Assert.Equal(string.Empty, update.URL);
            Assert.Equal(string.Empty, update.LocalFilePath);
        }

        /// <summary>
        /// For CR950 and CR8200 the choice switches from the newest .bin, 1.10.0, to the newest
        /// .crvfw, 2.10.0, at running versions 2.0.8 and 1.12.2. CR1500 gets 3.0.0, a .hex. Because
        /// 1.10.0 and 2.10.0 win over 1.9.0 and 2.2.0, versions compare by number, not as text.
        /// </summary>
        [Theory]
        [InlineData("CR950", "2.0.7", "1.10.0")]
        [InlineData("CR950", "2.0.8", "2.10.0")]
        [InlineData("CR8200", "1.12.1", "1.10.0")]
        [InlineData("CR8200", "1.12.2", "2.10.0")]
        [InlineData("CR1500", "2.0.8", "3.0.0")]
        public async Task FirmwareFileKindFollowsModelAndRunningVersion(string modelName, string runningVersion, string expectedVersion)
        {
            // The search must succeed so that _fwAssetListing holds the listing it read.
            ServeSoftware("0.9.0");
            listings["/update/firmware/" + modelName + ".json"] = FirmwareListing;
            var update = new UpdateCortexTools3SWFW();
            Assert.True(await update.SearchForUpdateAsync(modelName));

            // SearchForUpdateAsync always passes the running version (1.0.0 here), so the choice for
            // other running versions is asked of the private method with the listing it read.
            var firmwareListing = typeof(UpdateCortexTools3SWFW).GetField("_fwAssetListing", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(update);
            // Private and static, so Invoke takes null as its target.
            var getLatest = typeof(UpdateCortexTools3SWFW).GetMethod("GetLatestVersionFirmwareAsset", BindingFlags.NonPublic | BindingFlags.Static);
            var firmwareAsset = (UpdateCortexTools3SWFW.FirmwareAsset)getLatest.Invoke(null, new[] { firmwareListing, modelName, new Version(runningVersion) });

            Assert.Equal(expectedVersion, firmwareAsset.version);
        }

        private void ServeSoftware(string version)
        {
            // A one-entry listing whose url is relative to the server address.
            listings["/update/software.json"] = @"{""results"":[{""name"":""CortexTools3"",""version"":""" + version + @""",""url"":""files/CortexTools3-" + version + @".msi"",""size"":""1""}]}";
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    // Closing the listener makes this throw, which ends the loop.
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    // the listener was closed
                    return;
                }

                // Matches on the path alone, so a query string does not change the lookup.
                if (listings.TryGetValue(context.Request.Url.AbsolutePath, out string listing))
                {
                    var body = Encoding.UTF8.GetBytes(listing);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                }
                else
                {
                    context.Response.StatusCode = 404;
                }

                // Sends the response; the search would otherwise wait for it.
                context.Response.Close();
            }
        }
    }
}
