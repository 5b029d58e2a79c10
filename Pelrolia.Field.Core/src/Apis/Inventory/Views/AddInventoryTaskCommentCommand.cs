/*
 * Request body pairing comment text with an optional, nullable task id.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Inventory.Views
{
    public class AddInventoryTaskCommentCommand
    {
        public Guid? ErptaskId { get; set; }
        public string Comment { get; set; }
    }
}
