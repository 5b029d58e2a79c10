/*
 * Carries a reset flag, access group names, and optional Android and Apple version numbers that
 * stay null when absent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Generic;
using System.Net.Http.Json;

namespace Pelrolia.Field.Core.Apis.Permissions.Views;

public class PermissionsView
{
    public bool ResetFlagSet { get; set; }

    public List<string>? AccessGroups { get; set; }

    public int? AndroidVersion { get; set; }

    public int? AppleVersion { get; set; }
}
