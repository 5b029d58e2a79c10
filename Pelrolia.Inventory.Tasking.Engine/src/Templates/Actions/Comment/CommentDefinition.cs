/*
 * Holds one Statement string and, unlike the Check definitions, sets no camelCase naming.
 */
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Comment
{
    public class CommentDefinition
    {
        public string Statement { get; set; }
    }
}
