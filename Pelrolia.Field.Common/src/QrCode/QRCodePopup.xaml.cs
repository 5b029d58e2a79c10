/*
 * Popup bound to its view model; when the model raises OnClose, it closes and returns SelectedItem
 * as its result.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;

namespace Pelrolia.Field.Common.QrCode;

public partial class QRCodePopup : Popup
{
    public QRCodePopup(QRCodePopupViewModel viewModel)
    {
        BindingContext = viewModel;
        InitializeComponent();
        viewModel.OnClose += async (_, _) => { await CloseAsync(viewModel?.SelectedItem); };
    }
}
