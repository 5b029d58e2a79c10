using System;

namespace Pelrolia.Field.Core;

/// <summary>
/// Raised when a scanned QR code cannot be matched.
/// </summary>
public class UnknownQrCodeException: Exception
{
}
