namespace Brateria.AskReply.Application;

/// <summary>
/// Provides a reference to the Application assembly to ensure proper loading
/// and resolution of all handlers and components in this layer.
/// </summary>
public static class ApplicationAssemblyReference
{
    /// <summary>
    /// Gets the assembly reference for the Brateria.AskReply.Application project
    /// </summary>
    public static readonly System.Reflection.Assembly Assembly = typeof(ApplicationAssemblyReference).Assembly;
}
