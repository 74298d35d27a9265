/*
 * Holds the assembly containing this type in a static field.
 */
namespace Brateria.Settings.Domain;

public static class SettingsDomainAssemblyReference
{
    public static readonly System.Reflection.Assembly Assembly =
        typeof(SettingsDomainAssemblyReference).Assembly;
}
