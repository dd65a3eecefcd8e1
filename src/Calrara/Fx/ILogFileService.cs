namespace Calrara.Fx
{
    /// <summary>
    /// Creates named writers for diagnostic log files.
    /// </summary>
    public interface ILogFileService
    {
        /// <summary>
        /// Creates a writer for the log file with the given name.
        /// </summary>
        ILogFileWriter CreateWriter(string name);
    }
}
