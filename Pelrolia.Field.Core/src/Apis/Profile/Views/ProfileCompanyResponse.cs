/*
 * Wraps a nullable list of companies, each carrying only an id and a name.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Pelrolia.Field.Core.Apis.Profile.Views;
public class ProfileCompanyResponse
{
    public List<ProfileCompanyItem>? Items { get; set; }
}

public class ProfileCompanyItem
{
    public Guid Id { get; set; }

    public string? Name { get; set; }
}
