using System.Windows.Input;

namespace Pelrolia.Field.Common.Controls.PelroliaSwitch;

/// <summary>
/// A switch whose IsToggled binds two-way (as Switch's does) and which runs ToggledCommand, with the
/// new value, when the user toggles it; a value that comes through a binding runs no command.
/// </summary>
public class PelroliaSwitch : Switch, ISwitch
{
    public static readonly BindableProperty ToggledCommandProperty =
        BindableProperty.Create(nameof(ToggledCommand), typeof(ICommand), typeof(PelroliaSwitch));

    public ICommand ToggledCommand
    {
        get => (ICommand)GetValue(ToggledCommandProperty);
        set => SetValue(ToggledCommandProperty, value);
    }

    // The platform switch reports the user's toggle through ISwitch.IsOn.
    bool ISwitch.IsOn
    {
        get => IsToggled;
        set
        {
            IsToggled = value;
            if (ToggledCommand?.CanExecute(value) == true)
                ToggledCommand.Execute(value);
        }
    }
}
