/*
 * Tints the magnifier icon inside the Android search view of a search bar gray, after the base
 * handler connects that view.
 */
using Android.Graphics;
using AndroidX.AppCompat.Widget;
using _Microsoft.Android.Resource.Designer;
using Android.Views;
using Android.Widget;
using Pelrolia.Field.Common;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;

public class CustomSearchBarHandler : SearchBarHandler
{
    protected override void ConnectHandler(SearchView platformView)
    {
        base.ConnectHandler(platformView);

        // Change search icon color
        var searchIcon = platformView.FindViewById<ImageView>(Resource.Id.search_mag_icon);
        // The shared gray is converted to an Android color before it tints the icon.
        searchIcon.SetColorFilter(ColorHelper.Gray.ToPlatform());
    }
}
