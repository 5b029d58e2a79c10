/*
 * Builds HTTP clients for the backend services, tagged with a Fusillade request priority that
 * defaults to UserInitiated.
 */
using System.Net.Http.Headers;
using Refit;
using Microsoft.Maui.Storage;
using Pelrolia.Field.Core.Apis.Inventory;
using Pelrolia.Field.Core.Apis.Tag;
using Pelrolia.Field.Core.Apis.Anchors;
using Polly;
using MediatR;
using Fusillade;
using Microsoft.Extensions.Logging;
using MediatR.Pipeline;
using Microsoft.Extensions.DependencyInjection;
using ModernHttpClient;

namespace Pelrolia.Field.Core.Apis.Services
{
    public interface IMobileApiFactory
    {
        /// <summary>
        /// Returns a typed client T rooted at baseApiUri with accessToken; the shown handlers build
        /// a new one on every call.
        /// </summary>
        T Create<T>(Uri baseApiUri, string accessToken, Priority priority = Priority.UserInitiated);
        HttpClient Create(Priority priority = Priority.UserInitiated);
    }
}
