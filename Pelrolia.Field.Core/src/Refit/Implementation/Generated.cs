/*
 * Turns calls on the app's REST API interfaces into HTTP requests through Refit, with one private
 * nested class per interface. Each class receives an HttpClient and an IRequestBuilder in its
 * constructor and keeps both, unchanged, for its lifetime. Every public method packs its
 * parameters into an object array and asks the builder for a delegate matching the interface
 * method by name and parameter types. It then invokes that delegate with the client and the array,
 * and awaits the returned object cast to the method's Task type. The explicit interface members
 * forward to these public methods, so both entry points take the same path, and the classes share
 * no state with one another.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Text.Json;
using System.Text.Json.Serialization;
using CoreInject = Microsoft.Extensions.DependencyInjection;

namespace Refit.Implementation
{
    /// <summary>
    /// Holds the concrete implementations of the REST API interfaces.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    [System.Diagnostics.DebuggerNonUserCode]
    [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
    [System.Reflection.Obfuscation(Exclude=true)]
    [EditorBrowsableAttribute(EditorBrowsableState.Never)]
    internal static class GeneratedPelrolia_Field_Core
    {
        /// <summary>
        /// This empty initializer runs once when the module loads. Its DynamicDependency attribute
        /// tells the trimmer to keep every member of GeneratedPelrolia_Field_Core, so the nested client classes stay
        /// available when they are reached only through reflection.
        /// </summary>
        [System.Runtime.CompilerServices.ModuleInitializer]
        [System.Diagnostics.CodeAnalysis.DynamicDependency(System.Diagnostics.CodeAnalysis.DynamicallyAccessedMemberTypes.All, typeof(GeneratedPelrolia_Field_Core))]
        public static void Initialize()
        {
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Account.IAccountApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisAccountIAccountApi : global::Pelrolia.Field.Core.Apis.Account.IAccountApi
        {

            /// <summary>
            /// Builder that maps an interface method name plus its parameter types to a callable
            /// request delegate; assigned once in the constructor and read by every API method of
            /// this class.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// The HttpClient that all requests from this instance go through; it is handed to each
            /// request delegate as its first argument.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisAccountIAccountApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisAccountIAccountApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored exactly as given; this constructor does no validation of either argument.
                Client = client;
                // The builder has to describe an interface with a ChangePassword method taking a
                // ChangePasswordCommand, or the lookup in ChangePassword has nothing to match.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task ChangePassword(global::Pelrolia.Field.Core.Apis.Account.Views.ChangePasswordCommand command)
            {
                // The command is the single argument, so slot 0 of this array pairs with slot 0 of
                // the type array on the next line.
                var arguments = new object[] { command };
                // Looks the method up by name together with its exact parameter type list, which
                // keeps the choice unambiguous even if the interface gained an overload. The
                // lookup runs on every call; this class caches nothing between calls.
                var func = requestBuilder.BuildRestResultFuncForMethod("ChangePassword", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Account.Views.ChangePasswordCommand) });
                // The delegate returns object, so it is cast to Task; there is no result to pass
                // back. ConfigureAwait(false) resumes without the captured synchronization
                // context, and any exception from the request rethrows here to the caller.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Account.IAccountApi.ChangePassword(global::Pelrolia.Field.Core.Apis.Account.Views.ChangePasswordCommand command) => ChangePassword(command);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Anchors.IAnchorApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisAnchorsIAnchorApi : global::Pelrolia.Field.Core.Apis.Anchors.IAnchorApi
        {

            /// <summary>
            /// Request builder for this anchor client; set once in the constructor and used only by
            /// Get.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client passed into the single request delegate of this class; it never changes after
            /// construction.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisAnchorsIAnchorApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisAnchorsIAnchorApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Kept as given, without checks.
                Client = client;
                // The builder must know a parameterless Get method, since that is the only lookup
                // this class makes.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Anchors.Views.AnchorView>> Get()
            {
                // An empty array rather than null is passed, matching the empty type list on the
                // next line.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless Get.
                var func = requestBuilder.BuildRestResultFuncForMethod("Get", new Type[] {  });
                // The cast must name the exact Task<List<AnchorView>> the delegate produces; any
                // other type argument throws InvalidCastException at run time. The awaited list is
                // returned as is.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Anchors.Views.AnchorView>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Anchors.Views.AnchorView>> global::Pelrolia.Field.Core.Apis.Anchors.IAnchorApi.Get() => Get();
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Areas.IAreaApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisAreasIAreaApi : global::Pelrolia.Field.Core.Apis.Areas.IAreaApi
        {

            /// <summary>
            /// Request builder for the area client, shared by GetAreas and AssignAreas.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Same client for both area requests; it is read-only after construction.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisAreasIAreaApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisAreasIAreaApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Both lookups below go through this one builder, so it must describe an interface
                // with GetAreas and AssignAreas.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Areas.ViewModels.AreaView>> GetAreas()
            {
                // No parameters, so an empty argument array.
                var arguments = new object[] {  };
                // Empty type list: the parameterless GetAreas.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetAreas", new Type[] {  });
                // Cast to the exact list task type, then the awaited list is returned unchanged.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Areas.ViewModels.AreaView>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task AssignAreas(global::Pelrolia.Field.Core.Apis.Areas.ViewModels.AssignTechnicianAreasCommand command)
            {
                // The command sits at index 0, matching the single entry of the type array below.
                var arguments = new object[] { command };
                // The AssignTechnicianAreasCommand type in this array is what distinguishes this
                // lookup; the name alone would not pin down an overload.
                var func = requestBuilder.BuildRestResultFuncForMethod("AssignAreas", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Areas.ViewModels.AssignTechnicianAreasCommand) });
                // Awaited only for completion or failure; no value comes back to the caller.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Areas.ViewModels.AreaView>> global::Pelrolia.Field.Core.Apis.Areas.IAreaApi.GetAreas() => GetAreas();

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Areas.IAreaApi.AssignAreas(global::Pelrolia.Field.Core.Apis.Areas.ViewModels.AssignTechnicianAreasCommand command) => AssignAreas(command);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Divisions.IDivisionApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisDivisionsIDivisionApi : global::Pelrolia.Field.Core.Apis.Divisions.IDivisionApi
        {

            /// <summary>
            /// Request builder for the division client, used by GetDivisions and AssignDivisions.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for both division requests; never reassigned.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisDivisionsIDivisionApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisDivisionsIDivisionApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface that has both GetDivisions and AssignDivisions, since
                // both are looked up through it.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Divisions.ViewModels.DivisionView>> GetDivisions()
            {
                // Empty argument array for a parameterless call.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless GetDivisions.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetDivisions", new Type[] {  });
                // The delegate result is cast to the division list task and awaited; a mismatched
                // cast would throw before any await.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Divisions.ViewModels.DivisionView>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task AssignDivisions(global::Pelrolia.Field.Core.Apis.Divisions.ViewModels.AssignTechnicianDivisionsCommand command)
            {
                // Single command argument at index 0.
                var arguments = new object[] { command };
                // Name plus the AssignTechnicianDivisionsCommand parameter type identify the
                // method the builder resolves.
                var func = requestBuilder.BuildRestResultFuncForMethod("AssignDivisions", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Divisions.ViewModels.AssignTechnicianDivisionsCommand) });
                // Completion only; failures surface as exceptions rethrown by this await.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Divisions.ViewModels.DivisionView>> global::Pelrolia.Field.Core.Apis.Divisions.IDivisionApi.GetDivisions() => GetDivisions();

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Divisions.IDivisionApi.AssignDivisions(global::Pelrolia.Field.Core.Apis.Divisions.ViewModels.AssignTechnicianDivisionsCommand command) => AssignDivisions(command);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisExecutionIExecutionApi : global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi
        {

            /// <summary>
            /// Request builder for the execution client; each of its six API methods resolves its
            /// delegate through this field.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client shared by every execution request of this instance.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisExecutionIExecutionApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisExecutionIExecutionApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with all six execution methods, matched by name and
                // parameter types in the methods below.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Inventory.Tasking.Engine.Execution.Views.TaskExecutionItem>> GetExecutionItems()
            {
                // No parameters, so the array is empty.
                var arguments = new object[] {  };
                // Empty type list for the parameterless GetExecutionItems.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetExecutionItems", new Type[] {  });
                // The result type here is a TaskExecutionItem list from a different namespace than
                // the command types; the cast must use that exact type.
                return await ((Task<List<global::Pelrolia.Inventory.Tasking.Engine.Execution.Views.TaskExecutionItem>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task CreateAdhoc(global::Pelrolia.Field.Core.Apis.Execution.Views.CreateAdhocExecutionItemCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by the name CreateAdhoc plus the CreateAdhocExecutionItemCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("CreateAdhoc", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Execution.Views.CreateAdhocExecutionItemCommand) });
                // Awaited for completion; no value returned.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task Complete(global::Pelrolia.Field.Core.Apis.Execution.Views.CompleteExecutionItemCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by the name Complete plus the CompleteExecutionItemCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("Complete", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Execution.Views.CompleteExecutionItemCommand) });
                // Completion only; any request failure is rethrown to the caller from this await.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task Release(global::Pelrolia.Field.Core.Apis.Execution.Views.ReleaseExecutionItemCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by the name Release plus the ReleaseExecutionItemCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("Release", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Execution.Views.ReleaseExecutionItemCommand) });
                // Completion only.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task CanNotComplete(global::Pelrolia.Field.Core.Apis.Execution.Views.CanNotCompleteExecutionItemCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by the name CanNotComplete plus the CanNotCompleteExecutionItemCommand
                // type.
                var func = requestBuilder.BuildRestResultFuncForMethod("CanNotComplete", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Execution.Views.CanNotCompleteExecutionItemCommand) });
                // Completion only.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task UploadContent(string uploadId, StreamPart file)
            {
                // Two arguments in parameter order: uploadId at index 0 and file at index 1.
                // Swapping them would misalign with the type array below, which pairs index 0 with
                // string and index 1 with StreamPart.
                var arguments = new object[] { uploadId, file };
                // The type list must keep the same order as the interface signature (string, then
                // StreamPart); a different order would match no method with these parameters.
                // StreamPart is Refit's wrapper carrying a stream with its file name and content
                // type.
                var func = requestBuilder.BuildRestResultFuncForMethod("UploadContent", new Type[] { typeof(string), typeof(StreamPart) });
                // The stream inside the file part is not disposed here; its lifetime stays with
                // the caller.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Inventory.Tasking.Engine.Execution.Views.TaskExecutionItem>> global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi.GetExecutionItems() => GetExecutionItems();

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi.CreateAdhoc(global::Pelrolia.Field.Core.Apis.Execution.Views.CreateAdhocExecutionItemCommand command) => CreateAdhoc(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi.Complete(global::Pelrolia.Field.Core.Apis.Execution.Views.CompleteExecutionItemCommand command) => Complete(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi.Release(global::Pelrolia.Field.Core.Apis.Execution.Views.ReleaseExecutionItemCommand command) => Release(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi.CanNotComplete(global::Pelrolia.Field.Core.Apis.Execution.Views.CanNotCompleteExecutionItemCommand command) => CanNotComplete(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Execution.IExecutionApi.UploadContent(string uploadId, StreamPart file) => UploadContent(uploadId, file);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisInventoryIInventoryApi : global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi
        {

            /// <summary>
            /// Request builder for the inventory client; each of its six methods resolves its
            /// delegate through it.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for every inventory request, including the ones that return raw responses.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisInventoryIInventoryApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisInventoryIInventoryApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with all six inventory methods looked up below.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryMapItem>> GetItems()
            {
                // Empty argument array for the parameterless GetItems.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless GetItems.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetItems", new Type[] {  });
                // Cast to the InventoryMapItem list task and awaited; the list is returned
                // unchanged.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryMapItem>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<HttpResponseMessage> GetPhoto(Guid itemId)
            {
                // The Guid is a value type, so placing it in the object array boxes a copy; later
                // changes to itemId cannot affect this call.
                var arguments = new object[] { itemId };
                // typeof(Guid) here must match the interface's parameter type exactly; a
                // Nullable<Guid> parameter, for example, would not be matched by this entry.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetPhoto", new Type[] { typeof(Guid) });
                // Returns the HttpResponseMessage itself rather than a deserialized body, so
                // reading its content and disposing it are left to the caller.
                return await ((Task<HttpResponseMessage>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryItemCommentView>> GetComments(Guid inventoryItemId)
            {
                // Guid boxed into slot 0.
                var arguments = new object[] { inventoryItemId };
                // Resolved by the name GetComments with a single Guid parameter.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetComments", new Type[] { typeof(Guid) });
                // The comment list is returned as the builder's task produces it.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryItemCommentView>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryItemContentView>> GetContent(Guid inventoryItemId)
            {
                // Guid boxed into slot 0.
                var arguments = new object[] { inventoryItemId };
                // Resolved by the name GetContent with a single Guid parameter; this differs from
                // DownloadContent only in name and return type.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetContent", new Type[] { typeof(Guid) });
                // Returns the content list rather than raw bytes; DownloadContent is the
                // raw-response counterpart.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryItemContentView>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<HttpResponseMessage> DownloadContent(Guid contentId)
            {
                // Guid boxed into slot 0.
                var arguments = new object[] { contentId };
                // Resolved by the name DownloadContent with one Guid parameter.
                var func = requestBuilder.BuildRestResultFuncForMethod("DownloadContent", new Type[] { typeof(Guid) });
                // Raw response is returned undisposed; the caller reads the body and disposes it.
                return await ((Task<HttpResponseMessage>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<HttpResponseMessage> DownloadTaskContent(string fileId)
            {
                // Unlike the other downloads, the identifier here is a string, not a Guid.
                var arguments = new object[] { fileId };
                // The type list holds typeof(string), so the lookup matches a single string
                // parameter.
                var func = requestBuilder.BuildRestResultFuncForMethod("DownloadTaskContent", new Type[] { typeof(string) });
                // Raw response returned as is; the caller owns it and must dispose it.
                return await ((Task<HttpResponseMessage>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryMapItem>> global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi.GetItems() => GetItems();

            /// <inheritdoc />
            Task<HttpResponseMessage> global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi.GetPhoto(Guid itemId) => GetPhoto(itemId);

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryItemCommentView>> global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi.GetComments(Guid inventoryItemId) => GetComments(inventoryItemId);

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Inventory.Views.InventoryItemContentView>> global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi.GetContent(Guid inventoryItemId) => GetContent(inventoryItemId);

            /// <inheritdoc />
            Task<HttpResponseMessage> global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi.DownloadContent(Guid contentId) => DownloadContent(contentId);

            /// <inheritdoc />
            Task<HttpResponseMessage> global::Pelrolia.Field.Core.Apis.Inventory.IInventoryApi.DownloadTaskContent(string fileId) => DownloadTaskContent(fileId);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Locations.ILocationsApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisLocationsILocationsApi : global::Pelrolia.Field.Core.Apis.Locations.ILocationsApi
        {

            /// <summary>
            /// Request builder for the locations client, used only by GetLocations.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for the single location request.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisLocationsILocationsApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisLocationsILocationsApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with a GetLocations method taking a
                // GetLocationsRequest.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Locations.Views.LocationItem>> GetLocations(global::Pelrolia.Field.Core.Apis.Locations.Views.GetLocationsRequest request)
            {
                // The whole request object occupies slot 0; how its properties map onto the HTTP
                // request is decided by the interface method's Refit attributes, not here.
                var arguments = new object[] { request };
                // Resolved by name plus the GetLocationsRequest type.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetLocations", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Locations.Views.GetLocationsRequest) });
                // Cast to the LocationItem list task, awaited, and returned.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Locations.Views.LocationItem>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Locations.Views.LocationItem>> global::Pelrolia.Field.Core.Apis.Locations.ILocationsApi.GetLocations(global::Pelrolia.Field.Core.Apis.Locations.Views.GetLocationsRequest request) => GetLocations(request);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Logs.ILogApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisLogsILogApi : global::Pelrolia.Field.Core.Apis.Logs.ILogApi
        {

            /// <summary>
            /// Request builder for the log upload client, shared by both upload methods.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client both uploads go through.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisLogsILogApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisLogsILogApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with UploadLog and UploadLogFile, each taking one
                // StreamPart.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task UploadLog(StreamPart file)
            {
                // The file part alone fills the argument array.
                var arguments = new object[] { file };
                // Both upload methods take a single StreamPart, so the method name is what
                // separates this lookup from UploadLogFile's.
                var func = requestBuilder.BuildRestResultFuncForMethod("UploadLog", new Type[] { typeof(StreamPart) });
                // Completion only; the part's stream is not disposed here.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task UploadLogFile(StreamPart file)
            {
                // Same single StreamPart argument as UploadLog.
                var arguments = new object[] { file };
                // Identical parameter types to UploadLog; only the name "UploadLogFile" selects
                // this method, so a renamed interface method would break the lookup.
                var func = requestBuilder.BuildRestResultFuncForMethod("UploadLogFile", new Type[] { typeof(StreamPart) });
                // Completion only.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Logs.ILogApi.UploadLog(StreamPart file) => UploadLog(file);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Logs.ILogApi.UploadLogFile(StreamPart file) => UploadLogFile(file);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Permissions.IPermissionsApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisPermissionsIPermissionsApi : global::Pelrolia.Field.Core.Apis.Permissions.IPermissionsApi
        {

            /// <summary>
            /// Request builder for the permissions client.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for the permissions request.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisPermissionsIPermissionsApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisPermissionsIPermissionsApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with a parameterless GetPermissions.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<global::Pelrolia.Field.Core.Apis.Permissions.Views.PermissionsView> GetPermissions()
            {
                // Empty argument array.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless GetPermissions.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetPermissions", new Type[] {  });
                // Unlike the list endpoints, the result is a single PermissionsView object; the
                // cast must use that exact task type.
                return await ((Task<global::Pelrolia.Field.Core.Apis.Permissions.Views.PermissionsView>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<global::Pelrolia.Field.Core.Apis.Permissions.Views.PermissionsView> global::Pelrolia.Field.Core.Apis.Permissions.IPermissionsApi.GetPermissions() => GetPermissions();
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Profile.IProfileApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisProfileIProfileApi : global::Pelrolia.Field.Core.Apis.Profile.IProfileApi
        {

            /// <summary>
            /// Request builder for the profile client, used by all four profile methods.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for every profile request of this instance.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisProfileIProfileApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisProfileIProfileApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with GetProfile, GetCompanies, SwitchCompanies and
                // HasAccess under these exact signatures.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<global::Pelrolia.Field.Core.Apis.Profile.Views.ProfileView> GetProfile()
            {
                // Empty argument array.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless GetProfile.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetProfile", new Type[] {  });
                // Returns one ProfileView from the awaited task.
                return await ((Task<global::Pelrolia.Field.Core.Apis.Profile.Views.ProfileView>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<global::Pelrolia.Field.Core.Apis.Profile.Views.ProfileCompanyResponse> GetCompanies()
            {
                // Empty argument array.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless GetCompanies.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetCompanies", new Type[] {  });
                // The result is a single ProfileCompanyResponse object, not a list.
                return await ((Task<global::Pelrolia.Field.Core.Apis.Profile.Views.ProfileCompanyResponse>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task SwitchCompanies(Guid companyId, string body)
            {
                // Two arguments in signature order: the boxed companyId Guid at index 0 and the
                // body string at index 1.
                var arguments = new object[] { companyId, body };
                // The pair (Guid, string) must match the interface order; listing (string, Guid)
                // would match no method with that signature.
                var func = requestBuilder.BuildRestResultFuncForMethod("SwitchCompanies", new Type[] { typeof(Guid), typeof(string) });
                // Completion only; nothing is returned.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<global::Pelrolia.Field.Core.Apis.Profile.Views.AccessResponse> HasAccess(Guid packageId)
            {
                // packageId Guid boxed into slot 0.
                var arguments = new object[] { packageId };
                // Resolved by the name HasAccess with a single Guid parameter.
                var func = requestBuilder.BuildRestResultFuncForMethod("HasAccess", new Type[] { typeof(Guid) });
                // The AccessResponse is returned as delivered; this code does not inspect it.
                return await ((Task<global::Pelrolia.Field.Core.Apis.Profile.Views.AccessResponse>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<global::Pelrolia.Field.Core.Apis.Profile.Views.ProfileView> global::Pelrolia.Field.Core.Apis.Profile.IProfileApi.GetProfile() => GetProfile();

            /// <inheritdoc />
            Task<global::Pelrolia.Field.Core.Apis.Profile.Views.ProfileCompanyResponse> global::Pelrolia.Field.Core.Apis.Profile.IProfileApi.GetCompanies() => GetCompanies();

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Profile.IProfileApi.SwitchCompanies(Guid companyId, string body) => SwitchCompanies(companyId, body);

            /// <inheritdoc />
            Task<global::Pelrolia.Field.Core.Apis.Profile.Views.AccessResponse> global::Pelrolia.Field.Core.Apis.Profile.IProfileApi.HasAccess(Guid packageId) => HasAccess(packageId);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Tag.ITagApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisTagITagApi : global::Pelrolia.Field.Core.Apis.Tag.ITagApi
        {

            /// <summary>
            /// Request builder for the tag client, used only by AssociateAsset.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for the tag request.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisTagITagApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisTagITagApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with AssociateAsset taking an
                // AssociateAssetTagCommand.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task AssociateAsset(global::Pelrolia.Field.Core.Apis.Tag.ViewModels.AssociateAssetTagCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by name plus the AssociateAssetTagCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("AssociateAsset", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Tag.ViewModels.AssociateAssetTagCommand) });
                // Completion only; errors rethrow from this await.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Tag.ITagApi.AssociateAsset(global::Pelrolia.Field.Core.Apis.Tag.ViewModels.AssociateAssetTagCommand command) => AssociateAsset(command);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisTasksITaskApi : global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi
        {

            /// <summary>
            /// Request builder for the task client; all six task methods look up their delegates
            /// through it.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for every task request of this instance.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisTasksITaskApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisTasksITaskApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with all six task methods and the parameter types
                // listed below.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem>> GetTasks(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.GetOutstandingTasksRequest request)
            {
                // The request object fills slot 0.
                var arguments = new object[] { request };
                // Resolved by the name GetTasks plus GetOutstandingTasksRequest; the method name
                // and the request type name differ, and both must match the interface.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetTasks", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.GetOutstandingTasksRequest) });
                // Returns the TaskMapItem list from the awaited task.
                return await ((Task<List<global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task<global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem> GetItem(Guid id)
            {
                // The id Guid is boxed into slot 0.
                var arguments = new object[] { id };
                // Resolved by the name GetItem with a single Guid parameter.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetItem", new Type[] { typeof(Guid) });
                // Returns a single TaskMapItem, the same type GetTasks returns a list of.
                return await ((Task<global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task StartProgress(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.StartTaskProgressCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by name plus the StartTaskProgressCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("StartProgress", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.StartTaskProgressCommand) });
                // Completion only.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task SetPosition(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.SetTaskPositionCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by name plus the SetTaskPositionCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("SetPosition", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.SetTaskPositionCommand) });
                // Completion only.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task ClearRoutes(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.ClearRouteCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by the name ClearRoutes plus ClearRouteCommand (singular); the
                // interface must use that exact type.
                var func = requestBuilder.BuildRestResultFuncForMethod("ClearRoutes", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.ClearRouteCommand) });
                // Completion only.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            public async Task AddRoute(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.AddRouteCommand command)
            {
                // Command at index 0.
                var arguments = new object[] { command };
                // Resolved by name plus the AddRouteCommand type.
                var func = requestBuilder.BuildRestResultFuncForMethod("AddRoute", new Type[] { typeof(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.AddRouteCommand) });
                // Completion only. This class does not order ClearRoutes before AddRoute; any such
                // sequencing is left to the caller.
                await ((Task)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem>> global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi.GetTasks(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.GetOutstandingTasksRequest request) => GetTasks(request);

            /// <inheritdoc />
            Task<global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.TaskMapItem> global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi.GetItem(Guid id) => GetItem(id);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi.StartProgress(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.StartTaskProgressCommand command) => StartProgress(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi.SetPosition(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.SetTaskPositionCommand command) => SetPosition(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi.ClearRoutes(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.ClearRouteCommand command) => ClearRoutes(command);

            /// <inheritdoc />
            Task global::Pelrolia.Field.Core.Apis.Tasks.ITaskApi.AddRoute(global::Pelrolia.Field.Core.Apis.Tasks.ViewModels.AddRouteCommand command) => AddRoute(command);
        }

        /// <summary>
        /// A concrete implementation of <see cref="global::Pelrolia.Field.Core.Apis.Templates.ITemplateApi"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Diagnostics.DebuggerNonUserCode]
        [global::Pelrolia.Field.CoreRefitInternalGenerated.Preserve]
        [System.Reflection.Obfuscation(Exclude=true)]
        [EditorBrowsableAttribute(EditorBrowsableState.Never)]
        private class PelroliaFieldCoreApisTemplatesITemplateApi : global::Pelrolia.Field.Core.Apis.Templates.ITemplateApi
        {

            /// <summary>
            /// Request builder for the template client, used only by GetAdhocTemplates.
            /// </summary>
            readonly IRequestBuilder requestBuilder;

            /// <summary>
            /// Client for the template request.
            /// </summary>
            public HttpClient Client { get; }

            /// <summary>
            /// Creates an instance of <see cref="PelroliaFieldCoreApisTemplatesITemplateApi"/> .
            /// </summary>
            /// <param name="client">The <see cref="HttpClient"/> used to make requests.</param>
            /// <param name="requestBuilder">Request builder.</param>
            public PelroliaFieldCoreApisTemplatesITemplateApi(HttpClient client, IRequestBuilder requestBuilder)
            {
                // Stored without validation.
                Client = client;
                // Must describe an interface with a parameterless GetAdhocTemplates.
                this.requestBuilder = requestBuilder;
            }

            /// <inheritdoc />
            public async Task<List<global::Pelrolia.Inventory.Tasking.Engine.Templates.Views.TaskTemplate>> GetAdhocTemplates()
            {
                // Empty argument array.
                var arguments = new object[] {  };
                // An empty type list selects the parameterless GetAdhocTemplates.
                var func = requestBuilder.BuildRestResultFuncForMethod("GetAdhocTemplates", new Type[] {  });
                // The list element type TaskTemplate comes from the tasking engine namespace; the
                // cast must use that exact type, and the awaited list is returned unchanged.
                return await ((Task<List<global::Pelrolia.Inventory.Tasking.Engine.Templates.Views.TaskTemplate>>)func(Client, arguments)).ConfigureAwait(false);
            }

            /// <inheritdoc />
            Task<List<global::Pelrolia.Inventory.Tasking.Engine.Templates.Views.TaskTemplate>> global::Pelrolia.Field.Core.Apis.Templates.ITemplateApi.GetAdhocTemplates() => GetAdhocTemplates();
        }
    }
}
