// Stand-in for the outside processing system: the in-memory record of the processes it was sent.
// Not the vendor's code.

using System.Collections.Concurrent;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Stubs.ProcessingServer;

public sealed class StoredProcess
{
    public int Id { get; set; }
    public DateTime CreatedDateTime { get; set; }
    public string? ActivityName { get; set; }
    public int? ProjectId { get; set; }
    public int? AccountId { get; set; }
    public int? FlowId { get; set; }
    public int? DossierId { get; set; }
    public Guid? DossierDocumentId { get; set; }
    public string? TagDescription { get; set; }
    public string? AccessLabel { get; set; }
    public int? Priority { get; set; }
    public Guid? GroupId { get; set; }
    public int? DocumentCount { get; set; }

    /// <summary>The request as it was received.</summary>
    public object? Request { get; set; }

    public GetProcessResponseDto ToDto() => new()
    {
        Id = Id,
        CreatedDateTime = CreatedDateTime,
        ActivityName = ActivityName,
        ProjectId = ProjectId,
        AccountId = AccountId,
        FlowId = FlowId,
        TagDescription = TagDescription,
        AccessLabel = AccessLabel,
        Priority = Priority,
        DocumentCount = DocumentCount
    };
}

public sealed class ProcessStore
{
    private readonly ConcurrentDictionary<int, StoredProcess> _processes = new();
    private int _lastId;

    public int Add(StoredProcess process)
    {
        // Ids start at 1 each time this stub starts, and processes live only in this dictionary,
        // so a restart forgets every stored process.
        process.Id = Interlocked.Increment(ref _lastId);
        process.CreatedDateTime = DateTime.UtcNow;
        _processes[process.Id] = process;
        return process.Id;
    }

    public StoredProcess? Get(int id) => _processes.TryGetValue(id, out var process) ? process : null;

    public IEnumerable<StoredProcess> All() => _processes.Values.OrderBy(p => p.Id);

    public List<int> RemoveGroup(Guid groupId)
    {
        var deleted = new List<int>();
        foreach (var process in _processes.Values.Where(p => p.GroupId == groupId).OrderBy(p => p.Id))
        {
            if (_processes.TryRemove(process.Id, out _))
            {
                deleted.Add(process.Id);
            }
        }

        return deleted;
    }
}
