/*
 * Registers an Android activity that receives browser-style VIEW intents with the callback scheme
 * below and passes them to MAUI's web authenticator callback handling, so an external sign-in can
 * return to the app.
 */
using Android.App;
using Android.Content.PM;

namespace Pelrolia.Field.Base.Platforms.Android;

/// <summary>
/// ORIGINAL URL: <see href="https://learn.microsoft.com/en-us/aspnet/core/security/authentication/google-logins?view=aspnetcore-8.0#android"/>
/// </summary>
[Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
[IntentFilter(new[] { "android.intent.action.VIEW" },
    Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
    DataScheme = CALLBACK_SCHEME)]
public class WebAuthenticationCallbackActivity : Microsoft.Maui.Authentication.WebAuthenticatorCallbackActivity
{
    // The intent filter uses this scheme, so only redirects with it reach this activity.
    const string CALLBACK_SCHEME = "field.app";
}
