// Stand-in for CommunityToolkit.Maui's Popup (v1 API) and IPopup. With no screen, the popup
// service shows a popup as a modal page holding its Content (see PopupService.cs).
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using LayoutAlignment = Microsoft.Maui.Primitives.LayoutAlignment;

namespace CommunityToolkit.Maui.Core
{
    public interface IPopup
    {
        Task CloseAsync(object? result = null, CancellationToken token = default);
    }
}

namespace CommunityToolkit.Maui.Views
{
    [ContentProperty(nameof(Content))]
    public class Popup : VisualElement, IPopup
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Popup),
            propertyChanged: (b, o, n) => { if (o is View old) ((Popup)b).RemoveLogicalChild(old); if (n is View v) ((Popup)b).AddLogicalChild(v); });
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(Size), typeof(Popup), default(Size));
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create(nameof(HorizontalOptions), typeof(LayoutAlignment), typeof(Popup), LayoutAlignment.Center);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create(nameof(VerticalOptions), typeof(LayoutAlignment), typeof(Popup), LayoutAlignment.Center);
        public static readonly BindableProperty CanBeDismissedByTappingOutsideOfPopupProperty = BindableProperty.Create(nameof(CanBeDismissedByTappingOutsideOfPopup), typeof(bool), typeof(Popup), true);

        public View? Content { get => (View?)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public Size Size { get => (Size)GetValue(SizeProperty); set => SetValue(SizeProperty, value); }
        public LayoutAlignment HorizontalOptions { get => (LayoutAlignment)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutAlignment VerticalOptions { get => (LayoutAlignment)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public bool CanBeDismissedByTappingOutsideOfPopup { get => (bool)GetValue(CanBeDismissedByTappingOutsideOfPopupProperty); set => SetValue(CanBeDismissedByTappingOutsideOfPopupProperty, value); }

        // Set by the popup service while the popup is shown: takes it down and answers the awaiting caller.
        internal Func<object?, Task>? Dismiss;

        /// <summary>Closes the popup; the ShowPopupAsync that opened it answers <paramref name="result"/>.</summary>
        public Task CloseAsync(object? result = null, CancellationToken token = default) => Dismiss?.Invoke(result) ?? Task.CompletedTask;
    }

    /// <summary>The modal page a shown popup lives on here (the phone draws it over the page instead).
    /// The back button stands for a tap outside the popup.</summary>
    public class PopupPage : ContentPage
    {
        public PopupPage(Popup popup)
        {
            Popup = popup;
            BindingContext = popup.BindingContext;
            Resources.MergedDictionaries.Add(popup.Resources);
            Content = popup.Content;
        }

        public Popup Popup { get; }

        protected override bool OnBackButtonPressed()
        {
            if (Popup.CanBeDismissedByTappingOutsideOfPopup) _ = Popup.CloseAsync(null);
            return true;
        }
    }
}
