namespace Calrara.Fx
{
    /// <summary>
    /// Writes lines to one diagnostic log file.
    /// </summary>
    public interface ILogFileWriter
    {
        /// <summary>
        /// Appends one line to the log file.
        /// </summary>
        void WriteLine(string line);
    }
}
