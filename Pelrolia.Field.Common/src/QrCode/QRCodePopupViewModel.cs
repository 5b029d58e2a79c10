/*
 * View model for a QR scanning popup. The detection command reads the first scanned result as an
 * absolute URL and accepts it only for one fixed host. It then parses the last path segment as a
 * tag GUID. On success it stores the GUID in SelectedItem and raises OnClose, so a listener can
 * read SelectedItem once the popup closes.
 */
using System.Diagnostics.CodeAnalysis;
using BarcodeScanning;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Core.Inventory.Tagging;
using Pelrolia.Field.Core.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Pelrolia.Field.Common.QrCode;

public partial class QRCodePopupViewModel(IMediator mediator, ILogger<QRCodePopupViewModel> logger)
    : ObservableObject
{
    private readonly IMediator _mediator = mediator;

    public Guid? SelectedItem { get; set; }
    /// <summary>
    /// Set to true while a batch is handled and back to false afterwards. The success path returns
    /// before the reset, so it stays true.
    /// </summary>
    [ObservableProperty] private bool pauseScanning;

    public event EventHandler? OnClose;

    [RelayCommand]
    private async Task DetectionFinished(BarcodeResult[] results)
    {
        // An empty result array is ignored, and PauseScanning is left unchanged.
        if (results.Any())
        {
            PauseScanning = true;
            try
            {
                if (!Uri.TryCreate(results.First()?.RawValue, UriKind.Absolute, out var codeUrl))
                    throw new UnknownQrCodeException();

                if (codeUrl.Authority != "tag.pelrolia.example") throw new UnknownQrCodeException();

                // A trailing slash leaves the last segment ending in "/", so parsing fails. For
                // example, a path ending in "/<guid>/" is rejected.
                if (Guid.TryParse(codeUrl.Segments.Last(), out var tagId))
                {
                    SelectedItem = tagId;
                    OnClose?.Invoke(this, EventArgs.Empty);
                    return;
                }

                // A known host whose last segment is not a GUID shows the same toast. Unlike a
                // rejected URL, it also logs a warning and closes the popup.
                await Toast.Make("The barcode scanned is not a known RalroLia formatted barcode",
                    duration: CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
                logger.LogWarning($"No Item was found with tag id: {codeUrl}");
                OnClose?.Invoke(this, EventArgs.Empty);
            }
            catch (UnknownQrCodeException)
            {
                // Covers a relative or unparsable value and any other host. Only a toast is shown,
                // so the popup stays open and scanning resumes.
                await Toast.Make("The barcode scanned is not a known RalroLia formatted barcode",
                    duration: CommunityToolkit.Maui.Core.ToastDuration.Long).Show();
            }
            catch (Exception e)
            {
                // Any other failure is logged, shown to the user and closes the popup.
                logger.LogError(e, "Error scanning barcode");
                await Toast.Make("There was an unknown error while trying to scan the barcode",
                        duration: CommunityToolkit.Maui.Core.ToastDuration.Long)
                    .Show();
                OnClose?.Invoke(this, EventArgs.Empty);
            }

            PauseScanning = false;
        }
    }

    [RelayCommand]
    public void ClosePopup()
    {
        OnClose?.Invoke(this, EventArgs.Empty);
    }
}
