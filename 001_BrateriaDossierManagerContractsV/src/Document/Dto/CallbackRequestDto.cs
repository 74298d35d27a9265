/*
 * Mutable record that carries a callback's state text, its numeric process id and a URL.
 */
namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public record CallbackRequestDto
{
    public string State { get; set; }
    public int ProcessId { get; set; }
    public Uri Url { get; set; }
}
