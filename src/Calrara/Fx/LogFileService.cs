/*
 * Appends timestamped lines to one file per name in a "logs" folder under the host's content root.
 * CreateWriter keeps one cached writer per name, so every caller with that name shares its lock,
 * and each WriteLine prefixes an ISO 8601 UTC timestamp.
 */
using Microsoft.Extensions.Hosting;
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Calrara.Fx
{
    /// <summary>
    /// Writes diagnostic lines to one file per writer name, in the "logs" folder of the content root.
    /// </summary>
    internal class LogFileService : ILogFileService
    {
        private readonly ConcurrentDictionary<string, LogFileWriter> _writers = new ConcurrentDictionary<string, LogFileWriter>();
        private string LogFolder { get; }

        public LogFileService(IHostEnvironment hostEnvironment)
        {
            LogFolder = Path.Combine(hostEnvironment.ContentRootPath, "logs");
        }

        public ILogFileWriter CreateWriter(string name)
        {
            // The name becomes the file name, so "audit" writes to logs/audit.log.
            return _writers.GetOrAdd(name, n => new LogFileWriter(Path.Combine(LogFolder, n + ".log")));
        }

        private class LogFileWriter : ILogFileWriter
        {
            private readonly object _lock = new object();
            private string FilePath { get; }

            public LogFileWriter(string filePath)
            {
                FilePath = filePath;
            }

            public void WriteLine(string line)
            {
                lock (_lock)
                {
                    // Creating the folder on each write means a folder deleted at runtime is
                    // recreated, and the append does not fail.
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    File.AppendAllText(FilePath, $"{DateTime.UtcNow:O} {line}{Environment.NewLine}");
                }
            }
        }
    }
}
