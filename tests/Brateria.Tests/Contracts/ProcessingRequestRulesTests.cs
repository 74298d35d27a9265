/*
 * Validates an empty CreateProcessRequestDto with every attribute applied and asserts that
 * ProjectId and FilePath are flagged while MetaDataPath is not.
 */
using System.ComponentModel.DataAnnotations;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Tests.Contracts;

public class ProcessingRequestRulesTests
{
    [Fact]
    public void CreateProcessRequest_without_its_required_ids_and_path_is_refused()
    {
        var request = new CreateProcessRequestDto();
        var results = new List<ValidationResult>();

        // Failures are collected per member rather than stopping at the first, so several members
        // can be checked from one call.
        var valid = Validator.TryValidateObject(request, new ValidationContext(request), results, validateAllProperties: true);

        Assert.False(valid);
        var members = results.SelectMany(r => r.MemberNames).ToList();
        Assert.Contains(nameof(CreateProcessRequestDto.ProjectId), members);
        Assert.Contains(nameof(CreateProcessRequestDto.FilePath), members);
        Assert.DoesNotContain(nameof(CreateProcessRequestDto.MetaDataPath), members);
    }
}
