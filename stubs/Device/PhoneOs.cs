// Stands in for what the phone's OS answers where MAUI has no hook to install a service: the permission checks and
// prompts (answered as the phone's user does), and reading a picked or taken file with its type. Patched into MAUI
// Essentials at install with Lib.Harmony.
using HarmonyLib;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Pelrolia.Field.Device;

internal static class PhoneOs
{
    private static readonly Lazy<Harmony> Patched = new(() =>
    {
        var harmony = new Harmony("pelrolia.field.device");
        Prefix(harmony, typeof(Permissions.BasePlatformPermission), "CheckStatusAsync", nameof(AnswerPermission));
        Prefix(harmony, typeof(Permissions.BasePlatformPermission), "RequestAsync", nameof(AnswerPermission));
        Prefix(harmony, typeof(FileBase), "PlatformOpenReadAsync", nameof(OpenRead));
        Prefix(harmony, typeof(FileBase), "PlatformGetContentType", nameof(ContentType));
        return harmony;
    });

    public static void Patch() => _ = Patched.Value;

    private static void Prefix(Harmony harmony, Type type, string method, string prefix) =>
        harmony.Patch(AccessTools.Method(type, method), new HarmonyMethod(typeof(PhoneOs), prefix));

    private static bool AnswerPermission(ref Task<PermissionStatus> __result)
    {
        __result = Task.FromResult(PhoneDevice.PermissionAnswer);
        return false;
    }

    private static bool OpenRead(FileBase __instance, ref Task<Stream> __result)
    {
        __result = Task.FromResult<Stream>(File.OpenRead(__instance.FullPath));
        return false;
    }

    private static bool ContentType(string __0, ref string __result)
    {
        __result = __0.TrimStart('.').ToLowerInvariant() switch
        {
            "jpg" or "jpeg" => "image/jpeg",
            "png" => "image/png",
            "gif" => "image/gif",
            "mp4" => "video/mp4",
            "pdf" => "application/pdf",
            "txt" => "text/plain",
            "json" => "application/json",
            _ => "application/octet-stream",
        };
        return false;
    }
}
