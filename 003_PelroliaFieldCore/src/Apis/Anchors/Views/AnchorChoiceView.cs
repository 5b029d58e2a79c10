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
        // Throws when this Name is null.
        return Name!.Equals(other?.Name, StringComparison.CurrentCultureIgnoreCase);
    }

    public override int GetHashCode()
    {
        // This hash is case-sensitive while Equals is not, so hashed sets may keep choices that
        // differ only in case.
        return Name?.GetHashCode() ?? 0;
    }
}
