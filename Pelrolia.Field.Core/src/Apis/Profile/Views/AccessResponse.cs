/*
 * Wraps a single flag saying whether access is granted.
 */
using Newtonsoft.Json;
using System.Net.Http;

namespace Pelrolia.Field.Core.Apis.Profile.Views;
public class AccessResponse
{
    public bool HasAccess { get; set; }
}
