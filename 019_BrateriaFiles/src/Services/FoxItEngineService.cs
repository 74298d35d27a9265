/*
 * Initialises and releases the process-wide Foxit library using a serial number and key read from
 * configuration. A static lock and flag make Library.Initialize run only once even when several
 * instances are built. ShutdownEngine clears the flag, so a later InitializeEngine initialises the
 * library again. Both methods complete synchronously and return already completed tasks.
 */
using foxit.common;
using Microsoft.Extensions.Configuration;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;

namespace Brateria.Files.Services;

[SingletonLifetime]
internal sealed class FoxItEngineService : IFoxItEngineService
{
    private readonly static object _libraryLock = new();
    private static bool _isLibraryInitialized;

    private readonly string _serialNumber;
    private readonly string _key;

    public FoxItEngineService(IConfiguration configuration)
    {
        // A missing serial number or key throws at construction time, before any initialisation is
        // attempted.
        _serialNumber = configuration.GetValue<string>("FoxIt:SerialNumber") ?? throw new RequiredPropertyIsNullException("FoxIt serialnumber must be set in the app settings");
        _key = configuration.GetValue<string>("FoxIt:Key") ?? throw new RequiredPropertyIsNullException("FoxIt key must be set in the app settings");
        // Because the constructor initialises the library, a failed Initialize throws from the
        // constructor and no instance is created.
        InitializeEngine();
    }

    public Task InitializeEngine()
    {
        lock (_libraryLock)
        {
            if (!_isLibraryInitialized)
            {
                var init = foxit.common.Library.Initialize(_serialNumber, _key);
                if (init != ErrorCode.e_ErrSuccess)
                    throw new InvalidOperationException($"Foxit Library Initialize Error: {init}");

                _isLibraryInitialized = true;
            }
        }

        return Task.CompletedTask;
    }

    public Task ShutdownEngine()
    {
        lock (_libraryLock)
        {
            if (!_isLibraryInitialized)
                return Task.CompletedTask;

            try
            {
                // Exceptions from Release are ignored, and the flag is still cleared afterwards.
                foxit.common.Library.Release();
            }
            catch (Exception)
            {
            }

            _isLibraryInitialized = false;
        }

        return Task.CompletedTask;
    }
}
