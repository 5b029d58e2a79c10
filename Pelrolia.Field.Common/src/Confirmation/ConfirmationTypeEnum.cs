/*
 * Confirmation kinds; Start, Stop, Add and DeleteData reuse existing values, so each compares
 * equal to the value it aliases.
 */
namespace Pelrolia.Field.Common.Confirmation;

public enum ConfirmationTypeEnum
{
    Success,
    Warning,
    Danger,
    Info,
    Start = Info,
    Stop = Warning,
    Add = Success,
    DeleteData = Danger
}
