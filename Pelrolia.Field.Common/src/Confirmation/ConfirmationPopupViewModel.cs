/*
 * Holds the text, icon and colors a confirmation popup binds to; the toolkit generates a
 * change-notifying property for each [ObservableProperty] field. Callers set ConfirmationType and
 * then call SetStyle, which fills in the color properties for that type. Changing the type later
 * does not restyle the popup until SetStyle runs again.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Pelrolia.Field.Common.Confirmation;

public partial class ConfirmationPopupViewModel : ObservableObject
{
    [ObservableProperty]
    private string header;

    [ObservableProperty]
    private string contentText;

    [ObservableProperty]
    private string confirmButtonText;

    [ObservableProperty]
    private string cancelButtonText;

    [ObservableProperty]
    private string icon;

    /// <summary>
    /// This is a plain property, so setting it raises no change notification and does not update
    /// any colors by itself.
    /// </summary>
    public ConfirmationTypeEnum ConfirmationType { get; set; }

    [ObservableProperty]
    private bool showConfirmButton = true;

    [ObservableProperty]
    private Color confirmButtonBackground;

    [ObservableProperty]
    private Color cancelButtonBackground;

    [ObservableProperty]
    private Color cancelButtonTextColor;

    [ObservableProperty]
    private Color backgroundColor;

    [ObservableProperty]
    private Color textColor;

    public ConfirmationPopupViewModel()
    {
        // The constructor does not call SetStyle, so every color stays at its default until
        // SetStyle is called.
        ConfirmationType = ConfirmationTypeEnum.Info;
        Icon = "\uF059";
    }

    public void SetStyle()
    {
        // The cancel button gets these same colors whatever the ConfirmationType is.
        CancelButtonBackground = ColorHelper.BlueButton;
        CancelButtonTextColor = ColorHelper.Blue;

        switch (ConfirmationType)
        {
            case ConfirmationTypeEnum.Success:
                ConfirmButtonBackground = ColorHelper.GreenButton;
                TextColor = ColorHelper.Green;
                BackgroundColor = ColorHelper.GreenBg; 
                break;
            case ConfirmationTypeEnum.Warning:
                ConfirmButtonBackground = ColorHelper.YellowButton;
                TextColor = ColorHelper.Yellow;
                BackgroundColor = ColorHelper.YellowBg;
                break;
            case ConfirmationTypeEnum.Danger:
                ConfirmButtonBackground = ColorHelper.RedButton;
                TextColor = ColorHelper.Red;
                BackgroundColor = ColorHelper.RedBg;
                break;
            case ConfirmationTypeEnum.Info:
                ConfirmButtonBackground = ColorHelper.BlueButton;
                TextColor = ColorHelper.Blue;
                BackgroundColor = ColorHelper.BlueBg;
                break;
            // Any other value keeps the earlier confirm button, text and background colors.
            default:
                break;
        }
    }

}
