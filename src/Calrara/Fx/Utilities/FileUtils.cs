using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Calrara.Fx.Utilities
{
    /// <summary>
    /// File helpers.
    /// </summary>
    public static class FileUtils
    {
        /// <summary>
        /// Reads a UTF-8 text file while allowing others to write or delete it at the same time.
        /// </summary>
        public static async ValueTask<string> ReadAllTextWithoutLockAsync(string filePath)
        {
            await using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, 4096, FileOptions.Asynchronous | FileOptions.SequentialScan);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            return await reader.ReadToEndAsync();
        }
    }
}
