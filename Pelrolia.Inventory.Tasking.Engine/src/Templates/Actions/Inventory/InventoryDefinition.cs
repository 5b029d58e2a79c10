/*
 * Lists the anchors of an inventory action, each with a Guid and separate Required and Activated
 * flags; Anchors has no initializer, so it is null until set.
 */
using System;
using System.Collections.Generic;
using FluentValidation;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Inventory
{
    public class InventoryDefinition
    {
        public List<InventoryAnchorDefinition> Anchors { get; set; }
    }

    public class InventoryAnchorDefinition
    {
        public Guid Id { get; set; }
        public bool Required { get; set; }
        public bool Activated { get; set; }
    }
}
