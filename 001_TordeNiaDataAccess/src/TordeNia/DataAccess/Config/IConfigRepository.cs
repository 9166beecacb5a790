/*
 * Contract for loading the logger configuration asynchronously, implemented over HTTP by
 * ConfigRepository.
 */
using System.Threading.Tasks;

namespace TordeNia.Widget.DataAccess.Config
{
  public interface IConfigRepository
  {
    Task<LoggerConfig> GetLoggerConfigAsync();
  }
}
