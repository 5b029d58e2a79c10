// Stands in for the back end gateway and the sign-in service, which can't be had here.
// One small ASP.NET Core app serves every gateway route Core's Refit interfaces call (under the
// paths of Core's UpdateApiDirectory) and the sign-in endpoints of UpdateSettings, from an
// in-memory store seeded from seed.json beside it.
//
//   dotnet run --project stubs/Server --urls http://127.0.0.1:5123 [--user technician|supervisor|nopackage] [--seed file]
//
// Tests start it in their own process with StubServer.StartAsync("http://127.0.0.1:0") (see StubServer.cs).
using Pelrolia.Field.Server;

var app = StubServer.Build(args);
await app.StartAsync();
Console.WriteLine($"Server stand-in on {string.Join(", ", app.Urls)}; sign-in signs in '{app.GetStore().SignInUser}'.");
await app.WaitForShutdownAsync();
