/*
 * Models a versioned task template with its targets, characteristics and sections in camelCase
 * JSON, and TaskTemplateValidator checks its top-level fields. The three ids are needed only when
 * Status is not New, so a new template may arrive without them. Name, a Version above zero, a
 * Status and at least one target are always required. This validator does not check Sections or
 * Characteristics.
 */
using System;
using System.Collections.Generic;
using FluentValidation;
using Newtonsoft.Json;

namespace Pelrolia.Inventory.Tasking.Engine.Templates.Views
{
    [JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
    public class TaskTemplate
    {
        [JsonProperty(PropertyName = "id")]
        public Guid Id { get; set; }
        [JsonProperty(PropertyName = "companyId")]
        public Guid? CompanyId { get; set; }
        [JsonProperty(PropertyName = "taskTemplateId")]
        public Guid TaskTemplateId { get; set; }
        [JsonProperty(PropertyName = "name")]
        public string Name { get; set; }
        public int Version { get; set; }
        public string Explanation { get; set; }
        [JsonProperty(PropertyName = "allowAdhoc")]
        public bool AllowAdhoc { get; set; }
        [JsonProperty(PropertyName = "latest")]
        public bool Latest { get; set; }
        /// <summary>
        /// Each target is written as its enum name, not its number, through StringEnumConverter
        /// applied per item.
        /// </summary>
        [JsonProperty(PropertyName = "targets", ItemConverterType = typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public List<TaskTargetEnum> Targets { get; set; }
        public DateTimeOffset? UploadedOn { get; set; }
        public string UploadedBy { get; set; }
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public TaskTemplateStatusEnum? Status { get; set; }
        [JsonProperty(PropertyName = "characteristics")]
        public List<TemplateCharacteristic> Characteristics { get; set; } = new List<TemplateCharacteristic>();

        public List<TaskTemplateSection> Sections { get; set; } = new List<TaskTemplateSection>();
    }

    public class TaskTemplateValidator : AbstractValidator<TaskTemplate>
    {
        public TaskTemplateValidator()
        {
            // A null Status makes Status != New true, so all three ids become required, and the
            // Status rule below fails as well.
            RuleFor(x => x.CompanyId).NotEmpty().When(x => x.Status != TaskTemplateStatusEnum.New);
            RuleFor(x => x.Id).NotEmpty().When(x => x.Status != TaskTemplateStatusEnum.New);
            RuleFor(x => x.TaskTemplateId).NotEmpty().When(x => x.Status != TaskTemplateStatusEnum.New);
            RuleFor(x => x.Name).NotEmpty();
            RuleFor(x => x.Version).GreaterThan(0);
            RuleFor(x => x.Status).NotEmpty();
            RuleFor(x => x.Targets).NotEmpty().WithMessage("The template needs to target at least one of Item or Location");
        }
    }
}
