namespace CortexTools3
{
    /// <summary>
    /// Holds the running application.
    /// </summary>
    public static class CortexToolsSingleton
    {
        /// <summary>
        /// Gets or sets the running application; set by CortexTools at startup.
        /// </summary>
        public static CortexTools Context { get; set; }
    }
}
