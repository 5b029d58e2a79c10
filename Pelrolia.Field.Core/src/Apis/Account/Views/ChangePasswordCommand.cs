/*
 * Carries the current and new password for a password change request.
 */
namespace Pelrolia.Field.Core.Apis.Account.Views;

public class ChangePasswordCommand
{
    public string? CurrentPassword { get; set; }

    public string? NewPassword { get; set; }
}
