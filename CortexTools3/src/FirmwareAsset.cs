using System;

namespace CortexTools3
{
    public partial class UpdateCortexTools3SWFW
    {
        /// <summary>
        /// Class FirmwareAsset.
        /// </summary>
        public class FirmwareAsset
        {
            /// <summary>
            /// The _version
            /// </summary>
            private Version _version;

            /// <summary>
            /// Gets or sets the name.
            /// </summary>
            /// <value>The name.</value>
            public string name { get; set; }
            /// <summary>
            /// Gets or sets the version.
            /// </summary>
            /// <value>The version.</value>
            public string version { get; set; }
            /// <summary>
            /// Gets the version number.
            /// </summary>
            /// <value>The version number.</value>
            public Version VersionNumber
            {
                get
                {
                    if (_version == null)
                    {
                        _version = new Version().ParseOrDefault(version);
                    }

                    return _version;
                }
            }
            /// <summary>
            /// Gets or sets the URL.
            /// </summary>
            /// <value>The URL.</value>
            public string url { get; set; }
            /// <summary>
            /// Gets or sets the size.
            /// </summary>
            /// <value>The size.</value>
            public string size { get; set; }
        }
    }
}
