/*
 * Pairs a child anchor with a dependency value and a flag marking it required.
 */
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Field.Core.Apis.Anchors.Views;

public class AnchorDependencyView
{
    public AnchorView? ChildAnchor { get; set; }
    public string? DependencyValue { get; set; }
    public bool IsRequired { get; set; }
}
