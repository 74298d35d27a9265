/*
 * Tests the Seq log-event layer in three parts: the factory that picks an event class for a
 * logging template, Map filling that event from a Seq event's properties, and the message text
 * built from the result. The message is tested for one event and for a group that sums its
 * entries. The Event helper builds the Seq EventEntity each test passes to Map, so every test
 * feeds in the same shape of data.
 */
using Brateria.Core.Constants;
using Brateria.Core.Logging.Abstractions;
using Brateria.Core.Logging.Common;
using Brateria.Core.Logging.SeqLogEvents;
using Newtonsoft.Json.Linq;
using Seq.Api.Model.Events;
using Seq.Api.Model.Shared;

namespace Brateria.Tests.Core;

public sealed class SeqLogEventTests
{
    /// <summary>
    /// Adds one property part per pair, in the given order, and passes each value through
    /// unchanged, so a JArray, a comma-joined string, a DateTime or null reaches Map exactly as the
    /// test wrote it.
    /// </summary>
    private static EventEntity Event(params (string Name, object? Value)[] properties) => new()
    {
        Properties = properties.Select(p => new EventPropertyPart { Name = p.Name, Value = p.Value }).ToList()
    };

    [Fact]
    public void Factory_maps_each_logged_template_to_its_event_and_a_fresh_instance_per_call()
    {
        Assert.IsType<UpdateDocumentFilenameLogEvent>(
            SeqLogEventFactory.CreateLogEvent(LoggingTemplatesConstants.UpdateDocumentFilenameTemplate));
        Assert.IsType<UpdateDossierStateDeadlineLogEvent>(
            SeqLogEventFactory.CreateLogEvent(LoggingTemplatesConstants.UpdateDossierStateWithDateTemplate));

        // The same template is asked for twice to check that the factory hands out a new instance
        // each time. Map writes into the instance, so a shared one would carry one event's
        // properties into the next.
        var first = SeqLogEventFactory.CreateLogEvent(LoggingTemplatesConstants.CreateSubsetTemplate);
        var second = SeqLogEventFactory.CreateLogEvent(LoggingTemplatesConstants.CreateSubsetTemplate);
        Assert.IsType<CreatedSubsetLogEvent>(first);
        Assert.NotSame(first, second);
    }

    [Fact]
    public void Factory_returns_null_for_a_template_it_does_not_know()
    {
        // Every known template gets an event class, but deduplication is not among them, so the
        // factory answers null and its callers must allow for that.
        Assert.Null(SeqLogEventFactory.CreateLogEvent(LoggingTemplatesConstants.DeduplicateSuccessDuplicatesTemplate));
    }

    [Fact]
    public void Group_message_sums_the_document_ids_of_all_entries()
    {
        var group = new SeqLogGroup { Username = "Piet" };
        // Two entries with 2 and 1 document ids. The group message reports their sum, 2 + 1 = 3,
        // together with the subset name and the group's username.
        foreach (var ids in new[] { 2, 1 })
        {
            var logEvent = SeqLogEventFactory.CreateLogEvent(LoggingTemplatesConstants.AddDocumentsToSubsetTemplate)!;
            logEvent.Map(Event(
                ("SubsetName", "Bijlagen"),
                ("DocumentIds", new JArray(Enumerable.Range(0, ids).Select(_ => Guid.NewGuid().ToString())))));
            group.Logs.Add(logEvent);
        }

        Assert.Equal("{Piet} heeft {3} Documenten aan Subset {\"Bijlagen\"} toegevoegd.", group.GetMessage());
    }

    [Fact]
    public void Deleted_documents_are_counted_from_the_comma_separated_ids()
    {
        // Declared as the interface type, so Map, Count and GetMessageTemplate are called as
        // ILogEvent exposes them.
        ILogEvent<EventEntity> logEvent = new DocumentDeletedLogEvent();
        // In this event DocumentIds is one comma-separated string rather than an array, and two
        // GUIDs joined by a single comma count as 2.
        logEvent.Map(Event(("DocumentIds", $"{Guid.NewGuid()},{Guid.NewGuid()}")));

        Assert.Equal(2, logEvent.Count());
        Assert.Equal("{Jan} heeft {2} Documenten verwijderd.", logEvent.GetMessageTemplate(logEvent.Count(), "Jan"));
    }

    [Fact]
    public void Document_state_names_are_shown_by_their_description_and_unknown_names_as_logged()
    {
        var logEvent = new UpdateDocumentStateLogEvent();
        // ValidationReady is a known state and is shown by its description. "Nonsense" matches no
        // state and is shown as it was logged instead of making the call fail.
        logEvent.Map(Event(("DocumentState", "ValidationReady"), ("OldDocumentState", "Nonsense"), ("DocumentName", "brief.pdf")));

        Assert.Equal(
            "{Jan} heeft de status van document {\"brief.pdf\"} aangepast van {\"Nonsense\"} naar {\"Klaar voor validatie\"}.",
            logEvent.GetMessageTemplate(1, "Jan"));
    }

    [Fact]
    public void Added_users_are_listed_one_token_each()
    {
        var logEvent = new AddUsersToDossierLogEvent();
        // Each name in the array becomes its own quoted token, and the tokens are joined by ", ".
        logEvent.Map(Event(("AddedUserNames", new JArray("anna", "bert"))));

        Assert.Equal("{Jan} heeft de gebruikers {\"anna\"}, {\"bert\"} aan het dossier toegevoegd.",
            logEvent.GetMessageTemplate(1, "Jan"));
    }

    [Fact]
    public void Deadline_dates_are_read_from_the_dossier_date_properties()
    {
        var logEvent = new UpdateDossierDeadlineLogEvent();
        // The old date is rendered month first as 03/01/2026, and a null new date is rendered as
        // {unknown}.
        logEvent.Map(Event(("OldDossierDate", new DateTime(2026, 3, 1)), ("NewDossierDate", null)));

        Assert.Equal("{Jan} heeft de deadline van dossier aangepast van {03/01/2026} naar {unknown}.",
            logEvent.GetMessageTemplate(1, "Jan"));
    }
}
