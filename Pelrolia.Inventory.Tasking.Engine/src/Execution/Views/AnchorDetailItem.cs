/*
 * Names one anchor by its Guid and pairs it with a string value.
 */
using System;

namespace Pelrolia.Inventory.Tasking.Engine.Execution.Views
{
    public class AnchorDetailItem
    {
        public Guid AnchorId { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
