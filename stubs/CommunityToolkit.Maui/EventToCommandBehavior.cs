// Stand-in for CommunityToolkit.Maui's EventToCommandBehavior: runs Command with CommandParameter
// whenever the attached element raises the event named by EventName (found by reflection).
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Behaviors;

public class EventToCommandBehavior : Behavior<VisualElement>
{
    public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
    public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
    public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

    public string? EventName { get => (string?)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
    public ICommand? Command { get => (ICommand?)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
    public object? CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

    VisualElement? element;
    EventInfo? eventInfo;
    Delegate? handler;

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        element = bindable;
        // A behavior does not inherit its element's BindingContext; it follows it, so its bindings resolve.
        BindingContext = bindable.BindingContext;
        bindable.BindingContextChanged += OnElementBindingContextChanged;
        eventInfo = bindable.GetType().GetRuntimeEvent(EventName ?? "")
            ?? throw new ArgumentException($"{bindable.GetType().Name} has no event named '{EventName}'.");
        handler = Delegate.CreateDelegate(eventInfo.EventHandlerType!, this, GetType().GetMethod(nameof(OnEvent), BindingFlags.NonPublic | BindingFlags.Instance)!);
        eventInfo.AddEventHandler(bindable, handler);
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        bindable.BindingContextChanged -= OnElementBindingContextChanged;
        if (eventInfo is not null && handler is not null) eventInfo.RemoveEventHandler(bindable, handler);
        element = null; eventInfo = null; handler = null;
        base.OnDetachingFrom(bindable);
    }

    void OnElementBindingContextChanged(object? sender, EventArgs e) => BindingContext = element?.BindingContext;

    void OnEvent(object? sender, EventArgs e)
    {
        // Passes CommandParameter even when it is null, whereas the toolkit's behavior then hands
        // the command the event args (or their converted value through EventArgsConverter, which
        // this stub lacks).
        var parameter = CommandParameter;
        if (Command?.CanExecute(parameter) == true) Command.Execute(parameter);
    }
}
