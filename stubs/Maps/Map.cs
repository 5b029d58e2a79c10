// Stand-in for Microsoft.Maui.Controls.Maps (Map, Pin, their event args, UseMauiMaps), kept plain:
// no renderer draws it. A map keeps its pins and the region it was last moved to, and a test
// clicks the map with SendMapClick and a pin with SendMarkerClick, as the phone's map would.
using System.Collections;
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Maps;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Controls.Maps")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2021/maui/maps", "Microsoft.Maui.Maps")]

namespace Microsoft.Maui.Controls.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);
        public static readonly BindableProperty IsShowingUserProperty = BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(Map));

        public Map() { }
        public Map(MapSpan region) => MoveToRegion(region);

        public MapType MapType { get => (MapType)GetValue(MapTypeProperty); set => SetValue(MapTypeProperty, value); }
        public bool IsShowingUser { get => (bool)GetValue(IsShowingUserProperty); set => SetValue(IsShowingUserProperty, value); }
        public IEnumerable? ItemsSource { get => (IEnumerable?)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public MapSpan? VisibleRegion { get; private set; }

        public event EventHandler<MapClickedEventArgs>? MapClicked;

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));

        /// <summary>A tap on the map at <paramref name="location"/>.</summary>
        public void SendMapClick(Location location) => MapClicked?.Invoke(this, new MapClickedEventArgs(location));
    }

    public class MapClickedEventArgs(Location location) : EventArgs
    {
        public Location Location { get; } = location;
    }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public string Label { get; set; } = "";
        public string? Address { get; set; }
        public Location Location { get; set; } = new();

        public event EventHandler<PinClickedEventArgs>? MarkerClicked;

        /// <summary>A tap on the pin's marker; answers whether a handler asked to hide the info window.</summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class MapsAppBuilderExtensions
    {
        /// <summary>Nothing to set up: the stand-in map has no renderer.</summary>
        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
    }
}
