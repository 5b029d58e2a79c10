using System;

namespace Pelrolia.Field.Core.Apis.Anchors.Views;

/// <summary>
/// Choices with the same name count as equal, ignoring case, whatever their Id.
/// </summary>
public class AnchorChoiceView : IEquatable<AnchorChoiceView>
{
    public Guid Id { get; set; }

    public string? Name { get; set; }
    public Guid AnchorId { get; set; }
    public Guid? DependentAnchorId { get; set; }
    public string? DependentAnchorValue { get; set; }

    public bool Equals(AnchorChoiceView? other)
    {
        return other != null && string.Equals(Name, other.Name, StringComparison.CurrentCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
        // Ignores case as Equals does, so choices that differ only in case share a hash.
        return Name == null ? 0 : StringComparer.CurrentCultureIgnoreCase.GetHashCode(Name);
    }
}
