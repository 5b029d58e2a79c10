/*
 * Describes one anchor with its id, names, sort order, icon name, value, parent and anchor type,
 * plus nullable lists of choices and child-anchor dependencies. Choices compare equal by name,
 * ignoring case.
 */
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections.Generic;
using System.Text.Encodings.Web;

namespace Pelrolia.Field.Core.Apis.Anchors.Views;

public class AnchorView
{
    public Guid Id { get; set; }

    public string? Name { get; set; }

    public string? DisplayName { get; set; }

    public int Order { get; set; }

    public string? MobileIconName { get; set; }

    public string? Value { get; set; }
    public string? Parent { get; set; }
    public AnchorTypeEnum AnchorType { get; set; }
    public List<AnchorChoiceView>? Choices { get; set; }
    public List<AnchorDependencyView>? Dependencies { get; set; }
}
