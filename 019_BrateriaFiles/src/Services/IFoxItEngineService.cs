/*
 * Asynchronously initializes and shuts down the document engine used by the file services.
 */
using System.Threading.Tasks;

namespace Brateria.Files.Services;

public interface IFoxItEngineService
{
    Task InitializeEngine();
    Task ShutdownEngine();
}
