using System;
using System.Collections.Generic;

namespace CortexTools3
{
    public partial class UpdateCortexTools3SWFW
    {
        /// <summary>
        /// Class SoftwareAsset.
        /// </summary>
        public class SoftwareAsset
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
            /// Gets or sets the URL.
            /// </summary>
            /// <value>The URL.</value>
            public string url { get; set; }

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
        }



        public class SoftwareAssetList
        {
            /// <summary>
            /// Gets or sets the results.
            /// </summary>
            /// <value>The results.</value>
            public IList<SoftwareAsset> results { get; set; }
        }
    }

}
