/*
 * Adds an extension to the popup service that opens the confirmation popup as a danger-styled
 * error dialog with a close button and no confirm button, showing the exception message after a
 * fixed retry notice.
 */
using CommunityToolkit.Maui.Core;
using Pelrolia.Field.Common.Confirmation;

namespace Pelrolia.Field.Common.Helpers;

public static class ErrorPopupFactory
{
    public static async Task ShowErrorPopupAsync(this IPopupService popupService, Exception exception)
    {
        await popupService.ShowPopupAsync<ConfirmationPopupViewModel>(viewModel =>
        {
            viewModel.Header = "Unexpected Error";
            // Only the exception's Message is shown; the stack trace and inner exceptions are left
            // out.
            viewModel.ContentText =
                "There was an unexpected error while attempting the last operation, Please retry your request or contact RalroLia support with the following details: " +
                exception.Message;
            viewModel.CancelButtonText = "Close";
            viewModel.ShowConfirmButton = false;
            viewModel.ConfirmationType = ConfirmationTypeEnum.Danger;
            viewModel.Icon = "!";

            viewModel.SetStyle();
        });
    }
}
