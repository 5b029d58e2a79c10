using CommunityToolkit.Maui.Views;

namespace Pelrolia.Field.Common.Confirmation;

/// <summary>
/// Asks the user to confirm; the popup closes with true on confirm and false on cancel.
/// </summary>
public partial class ConfirmationPopup : Popup
{
    public ConfirmationPopup()
    {
        InitializeComponent();
    }

    private async void OnConfirmClicked(object sender, EventArgs e) => await CloseAsync(true);

    private async void OnCancelClicked(object sender, EventArgs e) => await CloseAsync(false);
}
