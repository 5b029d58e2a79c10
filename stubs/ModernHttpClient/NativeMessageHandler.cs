// Stands in for ModernHttpClient (the phone's native HTTP stack; the package is not served here):
// its NativeMessageHandler is .NET's own HttpClientHandler.
namespace ModernHttpClient;

public class NativeMessageHandler : HttpClientHandler
{
}
