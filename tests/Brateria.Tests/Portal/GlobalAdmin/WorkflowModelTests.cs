/*
 * Runs WorkflowModel's DataAnnotations rules the same way the form's validator does, then checks
 * each failure's message and the member it names.
 */
using System.ComponentModel.DataAnnotations;
using Brateria.DossierManager.Portal.GlobalAdmin.Components;
using Xunit;

namespace Brateria.Tests.Portal.GlobalAdmin;

/// <summary>
/// The rules the add-workflow dialog's form checks (its DataAnnotationsValidator) before a workflow
/// is sent to the settings service.
/// </summary>
public class WorkflowModelTests
{
    /// <summary>
    /// validateAllProperties true makes every attribute run; with false, TryValidateObject checks
    /// only Required, so the length and range rules would be skipped.
    /// </summary>
    private static List<ValidationResult> Validate(WorkflowModel model)
    {
        var results = new List<ValidationResult>();
        Validator.TryValidateObject(model, new ValidationContext(model), results, validateAllProperties: true);
        return results;
    }

    [Fact]
    public void A_filled_in_workflow_passes()
    {
        var model = new WorkflowModel { WorkflowName = "Anonimiseren", WorkflowId = 3, ProjectId = 12, AccountId = 7 };

        Assert.Empty(Validate(model));
    }

    [Fact]
    public void A_name_shorter_than_five_characters_is_refused()
    {
        // Four characters, one below the minimum of five.
        var model = new WorkflowModel { WorkflowName = "Anon", WorkflowId = 3, ProjectId = 12, AccountId = 7 };

        var result = Assert.Single(Validate(model));
        Assert.Equal("Workflow naam moet minstens 5 karakters bevatten.", result.ErrorMessage);
        Assert.Contains(nameof(WorkflowModel.WorkflowName), result.MemberNames);
    }

    [Fact]
    public void A_name_longer_than_twenty_characters_is_refused()
    {
        // 21 characters, one above the maximum of twenty.
        var model = new WorkflowModel { WorkflowName = new string('w', 21), WorkflowId = 3, ProjectId = 12, AccountId = 7 };

        var result = Assert.Single(Validate(model));
        Assert.Equal("Workflow naam mag niet langer zijn dan 20 karakters.", result.ErrorMessage);
    }

    [Fact]
    public void An_empty_number_field_is_reported_as_required_not_as_zero()
    {
        // Range attributes treat null as valid, so only Required reports the missing id, and the
        // test expects a single result.
        var model = new WorkflowModel { WorkflowName = "Anonimiseren", WorkflowId = null, ProjectId = 12, AccountId = 7 };

        var result = Assert.Single(Validate(model));
        Assert.Equal("Workflow ID is required.", result.ErrorMessage);
    }

    [Fact]
    public void An_id_below_one_is_refused()
    {
        // Zero is the first value below the minimum of one, so it triggers only the range message.
        var model = new WorkflowModel { WorkflowName = "Anonimiseren", WorkflowId = 3, ProjectId = 0, AccountId = 7 };

        var result = Assert.Single(Validate(model));
        Assert.Equal("Project ID moet minstens 1 zijn.", result.ErrorMessage);
    }
}
