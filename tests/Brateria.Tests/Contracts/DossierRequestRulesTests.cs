/*
 * Runs the DataAnnotations validator over CreateDocumentRequestDto and confirms which members are
 * flagged: a whitespace-only file name and an unset dossier id are refused, while the given hash
 * and the absent subset id pass.
 */
using System.ComponentModel.DataAnnotations;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Tests.Contracts;

public class DossierRequestRulesTests
{
    [Fact]
    public void CreateDocumentRequest_with_a_blank_file_name_and_no_dossier_is_refused_but_no_subset_is_fine()
    {
        var request = new CreateDocumentRequestDto { DocumentHash = "abc", FileName = "   " };
        var results = new List<ValidationResult>();

        // validateAllProperties: true makes the validator apply every attribute rather than only
        // Required, and results collects each failure with its member names.
        var valid = Validator.TryValidateObject(request, new ValidationContext(request), results, validateAllProperties: true);

        Assert.False(valid);
        var members = results.SelectMany(r => r.MemberNames).ToList();
        Assert.Contains(nameof(CreateDocumentRequestDto.FileName), members);
        Assert.Contains(nameof(CreateDocumentRequestDto.DossierId), members);
        Assert.DoesNotContain(nameof(CreateDocumentRequestDto.DocumentHash), members);
        Assert.DoesNotContain(nameof(CreateDocumentRequestDto.SubsetId), members);
    }
}
