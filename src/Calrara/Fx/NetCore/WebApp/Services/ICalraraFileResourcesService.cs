/*
 * Declares a lookup that returns a Stream for a file name within a folder path.
 */
using System.IO;

namespace Calrara.Fx.NetCore.WebApp.Services
{
  public interface ICalraraFileResourcesService
  {
    Stream GetResource(string folderPath, string fileName);
  }
}
