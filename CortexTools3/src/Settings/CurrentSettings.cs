using System;
using System.IO;

namespace CortexTools3.Settings
{
    /// <summary>
    /// The settings of the running application.
    /// </summary>
    public class CurrentSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CurrentSettings"/> class and makes it the current settings.
        /// </summary>
        public CurrentSettings()
        {
            Settings = this;
        }

        /// <summary>
        /// Gets the settings created last.
        /// </summary>
        public static CurrentSettings Settings { get; private set; }

        /// <summary>
        /// Gets or sets the project name.
        /// </summary>
        public string ProjectName { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the application runs for a test.
        /// </summary>
        public bool Testing { get; set; }

        /// <summary>
        /// Gets the left position of the image properties; NaN while unknown.
        /// </summary>
        public double ImagePropertiesLeft { get; } = double.NaN;

        /// <summary>
        /// Gets the folder that keeps the uploaded images, %LOCALAPPDATA%\CortexTools3.
        /// </summary>
        public string UploadFileDirectory { get; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CortexTools3");
    }
}
