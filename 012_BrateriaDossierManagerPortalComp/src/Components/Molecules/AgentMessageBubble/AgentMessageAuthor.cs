namespace Brateria.DossierManager.Portal.ComponentLibrary.Components.Molecules.AgentMessageBubble;

/// <summary>
/// Who wrote a message in the agent conversation.
/// </summary>
public enum AgentMessageAuthor
{
    User,
    Agent
}
