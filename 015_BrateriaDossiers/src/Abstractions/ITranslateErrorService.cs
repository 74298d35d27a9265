/*
 * Contract that maps a system note string to a translated error message.
 */
namespace Brateria.Dossiers.Abstractions;

public interface ITranslateErrorService
{
    string TranslateErrorMessage(string systemNote);
}
