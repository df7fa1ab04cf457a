using System.Collections.Generic;

namespace CortexTools3
{
    public partial class UpdateCortexTools3SWFW
    {
        /// <summary>
        /// Class FirmwareAssetList.
        /// </summary>
        public class FirmwareAssetList
        {
            /// <summary>
            /// Gets or sets the results.
            /// </summary>
            /// <value>The results.</value>
            public IList<FirmwareAsset> results { get; set; }
        }
    }
}
