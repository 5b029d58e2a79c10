using System.Windows.Input;

namespace Pelrolia.Field.Common.Controls.PelroliaSwitch;

/// <summary>
/// A switch whose IsToggled binds two-way (as Switch's does) and which runs ToggledCommand, with the
/// new value, each time it toggles.
/// </summary>
public class PelroliaSwitch : Switch
{
    public static readonly BindableProperty ToggledCommandProperty =
        BindableProperty.Create(nameof(ToggledCommand), typeof(ICommand), typeof(PelroliaSwitch));

    public ICommand ToggledCommand
    {
        get => (ICommand)GetValue(ToggledCommandProperty);
        set => SetValue(ToggledCommandProperty, value);
    }

    public PelroliaSwitch()
    {
        Toggled += (_, e) =>
        {
            if (ToggledCommand?.CanExecute(e.Value) == true)
                ToggledCommand.Execute(e.Value);
        };
    }
}
