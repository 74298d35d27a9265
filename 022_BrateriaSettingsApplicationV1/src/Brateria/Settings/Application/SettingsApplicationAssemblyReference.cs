/*
 * Exposes the assembly that holds this settings application code, so other code can refer to it.
 */
using System.Reflection;

namespace Brateria.Settings.Application;

public static class SettingsApplicationAssemblyReference
{
    public static readonly Assembly Assembly = typeof(SettingsApplicationAssemblyReference).Assembly;
}
