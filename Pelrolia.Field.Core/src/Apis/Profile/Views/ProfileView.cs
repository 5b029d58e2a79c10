using System;
using System.Collections.Generic;

namespace Pelrolia.Field.Core.Apis.Profile.Views;

/// <summary>
/// The signed-in user and the company they work for.
/// </summary>
public class ProfileView
{
    public string? UserName { get; set; }

    public bool IsInternal { get; set; }

    public Guid CompanyId { get; set; }

    public string? CompanyName { get; set; }

    public List<string> Roles { get; set; } = new List<string>();
}
