/*
 * Empty Exception subclass, so callers can catch this case by its type.
 */
using System;

namespace Pelrolia.Field.Core.Inventory.Tagging;

public class UnknownQrCodeException : Exception
{
}
