// Stand-in for Prism's logging (Microsoft.Practices.Prism.Logging), written for CortexTools3's Bootstrapper.
namespace Microsoft.Practices.Prism.Logging
{
    /// <summary>
    /// Writes log messages somewhere.
    /// </summary>
    public interface ILoggerFacade
    {
        /// <summary>
        /// Writes the message.
        /// </summary>
        /// <param name="message">The message.</param>
        void Log(string message);
    }
}
