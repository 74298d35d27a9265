/*
 * Holds the assembly that contains this class, read once when the type initializes.
 */
using System.Reflection;

namespace Brateria.AskReply.Persistence;

public static class PersistenceAssemblyReference
{
    public static readonly Assembly Assembly = typeof(PersistenceAssemblyReference).Assembly;
}
