/*
 * Describes a file action by a Category and a free-text Description.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.File
{
    public class FileDefinition
    {
        public string Category { get; set; }
        public string Description { get; set; }
    }
}
