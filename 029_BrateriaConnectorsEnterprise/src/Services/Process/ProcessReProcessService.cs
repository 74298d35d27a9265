using System.Net.Http.Json;
using Microsoft.Extensions.Options;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Connectors.Enterprise.Settings;
using Brateria.Enterprise.DossierManager.Contracts.V1.Constants;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Connectors.Enterprise.Services.Process;

[ScopedLifetime]
public class ProcessReProcessService : IProcessReProcessService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ProcessReprocessOptions _options;

    public ProcessReProcessService(IHttpClientFactory httpClientFactory, IOptions<ProcessReprocessOptions> options)
    {
        _httpClientFactory = httpClientFactory;
        _options = options.Value;
    }

    public async Task<CreateProcessReprocessBulkResponseDto?> CreateProcessReProcess(
        CreateProcessReprocessBulkRequestDto request, bool skipValidationWhenValid)
    {
        // The flag is set on the request object before the request is wrapped in the command and
        // posted.
        request.SkipValidationWhenValid = skipValidationWhenValid;

        var client = EnterpriseHttpClient.Create(_httpClientFactory, _options);

        // The bulk route is appended to the processes route, and the request travels under the
        // command's Process property.
        var response = await client.PostAsJsonAsync(
            $"{EnterpriseRouteConstants.Processes}/{EnterpriseRouteConstants.ProcessReprocessingBulk}",
            new CreateProcessReprocessBulkCommand { Process = request });
        // A non-success status throws HttpRequestException before any body is read.
        response.EnsureSuccessStatusCode();

        // The result is nullable; ReadOptional decides what counts as no body.
        return await EnterpriseHttpClient.ReadOptional<CreateProcessReprocessBulkResponseDto>(response);
    }
}
