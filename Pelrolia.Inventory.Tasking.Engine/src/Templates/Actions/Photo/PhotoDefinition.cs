/*
 * Same shape as FileDefinition: a Category and a Description string.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Photo
{
    public class PhotoDefinition
    {
        public string Category { get; set; }
        public string Description { get; set; }
    }
}
