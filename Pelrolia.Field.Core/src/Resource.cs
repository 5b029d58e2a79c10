/*
 * Empty subclass that exposes the generated Android resource designer class under this namespace.
 */
using Microsoft.Extensions.Logging;
using System.Resources;
using static Android.Icu.Text.CaseMap;

namespace Pelrolia.Field.Core;

public class Resource : _Microsoft.Android.Resource.Designer.Resource
{
    public Resource() { }
}
