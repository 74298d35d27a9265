/*
 * Three state categories numbered 1 to 3; zero matches none.
 */
namespace Brateria.Dossiers.Domain.Enums;

public enum StateType
{
    DocumentState = 1,
    ProcessState = 2,
    ErrorState = 3
}
