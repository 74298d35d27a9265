/*
 * Declares _Imports, whose protected Execute method has an empty body.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary;

public class _Imports
{
    protected void Execute()
    {
    }
}
