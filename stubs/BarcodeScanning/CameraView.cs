// Stand-in for BarcodeScanning.Native.Maui (CameraView, BarcodeResult, UseBarcodeScanning), kept plain:
// there is no camera, so a test hands the view a scanned code with Detect.
using System.Windows.Input;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace BarcodeScanning;

public enum CaptureQuality { Low, Medium, High }

/// <summary>
/// Only None and QRCode are listed here, while the library's BarcodeFormats names many symbologies,
/// so other format flags cannot be set.
/// </summary>
[Flags]
public enum BarcodeFormats { None = 0, QRCode = 1 }

/// <summary>
/// Carries only RawValue in this stub, whereas the library's BarcodeResult also reports the code's
/// format, display value and position.
/// </summary>
public class BarcodeResult
{
    public string RawValue { get; init; } = "";
}

public class CameraView : View
{
    static BindableProperty Create<T>(string name, T defaultValue) => BindableProperty.Create(name, typeof(T), typeof(CameraView), defaultValue);

    public static readonly BindableProperty OnDetectionFinishedCommandProperty = Create<ICommand?>(nameof(OnDetectionFinishedCommand), null);
    public static readonly BindableProperty CaptureQualityProperty = Create(nameof(CaptureQuality), CaptureQuality.Medium);
    public static readonly BindableProperty CameraEnabledProperty = Create(nameof(CameraEnabled), false);
    public static readonly BindableProperty PauseScanningProperty = Create(nameof(PauseScanning), false);
    public static readonly BindableProperty ForceInvertedProperty = Create(nameof(ForceInverted), false);
    public static readonly BindableProperty TapToFocusEnabledProperty = Create(nameof(TapToFocusEnabled), false);
    public static readonly BindableProperty BarcodeSymbologiesProperty = Create(nameof(BarcodeSymbologies), BarcodeFormats.QRCode);
    public static readonly BindableProperty AimModeProperty = Create(nameof(AimMode), false);

    public ICommand? OnDetectionFinishedCommand { get => (ICommand?)GetValue(OnDetectionFinishedCommandProperty); set => SetValue(OnDetectionFinishedCommandProperty, value); }
    public CaptureQuality CaptureQuality { get => (CaptureQuality)GetValue(CaptureQualityProperty); set => SetValue(CaptureQualityProperty, value); }
    public bool CameraEnabled { get => (bool)GetValue(CameraEnabledProperty); set => SetValue(CameraEnabledProperty, value); }
    public bool PauseScanning { get => (bool)GetValue(PauseScanningProperty); set => SetValue(PauseScanningProperty, value); }
    public bool ForceInverted { get => (bool)GetValue(ForceInvertedProperty); set => SetValue(ForceInvertedProperty, value); }
    public bool TapToFocusEnabled { get => (bool)GetValue(TapToFocusEnabledProperty); set => SetValue(TapToFocusEnabledProperty, value); }
    public BarcodeFormats BarcodeSymbologies { get => (BarcodeFormats)GetValue(BarcodeSymbologiesProperty); set => SetValue(BarcodeSymbologiesProperty, value); }
    public bool AimMode { get => (bool)GetValue(AimModeProperty); set => SetValue(AimModeProperty, value); }

    /// <summary>The camera sees a code: runs OnDetectionFinishedCommand with one BarcodeResult, unless the
    /// camera is off or scanning is paused. Answers whether the code was handed on.</summary>
    public bool Detect(string rawValue)
    {
        if (!CameraEnabled || PauseScanning) return false;
        BarcodeResult[] results = [new BarcodeResult { RawValue = rawValue }];
        if (OnDetectionFinishedCommand?.CanExecute(results) != true) return false;
        OnDetectionFinishedCommand.Execute(results);
        return true;
    }
}

public static class BarcodeScanningAppBuilderExtensions
{
    /// <summary>Nothing to set up: the stand-in camera has no handler.</summary>
    public static MauiAppBuilder UseBarcodeScanning(this MauiAppBuilder builder) => builder;
}
