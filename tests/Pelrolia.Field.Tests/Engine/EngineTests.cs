/*
 * Tests the task engine only through MediatR requests. Each test builds a mediator that scans the
 * engine assembly, so every request goes to whichever handler that scan registers. One template
 * feeds both execution-item generation and template validation: a Check step carrying a
 * conditional step, a conditional section and an exception, followed by Verify, Photo, File,
 * Inventory, AssignTag and End. The generated items then go through the per-action execution
 * validators, first unanswered and then filled in. Condition and exception validation are driven
 * with hand-built steps.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Pelrolia.Inventory.Tasking.Engine.Execution;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Comment;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.File;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Geolocate;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Inventory;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Photo;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Xunit;

namespace Pelrolia.Field.Tests.Engine;

public class EngineTests
{
    /// <summary>
    /// New for each test run and shared by every test in the class. The Verify and Inventory
    /// definitions and the target's anchor all carry it, so the generated Verify step can find the
    /// target's "Red" value.
    /// </summary>
    static readonly Guid AnchorId = Guid.NewGuid();

    // The engine registered as Core's Bootstrapping does it: MediatR scanning the engine assembly.
    static IMediator Mediator() => new ServiceCollection()
        .AddMediatR(c => c.RegisterServicesFromAssemblies(typeof(GenerateExecutionItem).Assembly))
        .BuildServiceProvider().GetRequiredService<IMediator>();

    /// <summary>
    /// Serialises the anonymous definition into a JObject. A null definition stays null rather than
    /// becoming an empty object, which is how the End step gets no definition.
    /// </summary>
    static TaskTemplateStep Step(int order, ActionTypeEnum type, object definition, bool required = true) =>
        new() { Order = order, ActionType = type, IsRequired = required, ActionDefinition = definition == null ? null : JObject.FromObject(definition) };

    /// <summary>
    /// Builds a new template on each call, so the validation test can change its copy without
    /// touching any other test. Each nested step has Order 1 within its own list.
    /// </summary>
    public static TaskTemplate Template()
    {
        // The conditional step, conditional section and exception below all use the condition
        // answer=true, which is the Check form that ValidateCondition accepts.
        var check = Step(1, ActionTypeEnum.Check, new { question = "Is the door intact?", yesText = "Yes", noText = "No" });
        check.ConditionalSteps.Add(new TaskTemplateConditionalStepDefinition
        {
            Condition = JObject.FromObject(new { answer = true }),
            Step = Step(1, ActionTypeEnum.Comment, new { statement = "Describe the door" })
        });
        check.ConditionalSections.Add(new TaskTemplateConditionalSectionDefinition
        {
            Condition = JObject.FromObject(new { answer = true }),
            Section = new TaskTemplateSection { Name = "Repair", Steps = { Step(1, ActionTypeEnum.Geolocate, new { description = "Stand at the door" }) } }
        });
        check.Exceptions.Add(new TaskTemplateExceptionDefinition
        {
            Name = "Damaged", Description = "The door is damaged", Condition = JObject.FromObject(new { answer = true })
        });
        return new TaskTemplate
        {
            Id = Guid.NewGuid(), CompanyId = Guid.NewGuid(), TaskTemplateId = Guid.NewGuid(), Name = "Inspection", Version = 1,
            Status = TaskTemplateStatusEnum.New, Targets = new() { TaskTargetEnum.Inventory },
            Sections =
            {
                new TaskTemplateSection
                {
                    Name = "Checks",
                    Steps =
                    {
                        check,
                        Step(2, ActionTypeEnum.Verify, new { anchorId = AnchorId, raiseFlagWhenChanged = true }),
                        Step(3, ActionTypeEnum.Photo, new { category = "Door", description = "Front" }),
                        Step(4, ActionTypeEnum.File, new { category = "Plans", description = "Door plan" }),
                        Step(5, ActionTypeEnum.Inventory, new { anchors = new[] { new { id = AnchorId, required = true, activated = true } } }),
                        Step(6, ActionTypeEnum.AssignTag, new { description = "Scan the new tag" }),
                        Step(7, ActionTypeEnum.End, null)
                    }
                }
            }
        };
    }

    /// <summary>
    /// The target is an Inventory item with one anchor, "Colour" = "Red", under AnchorId. The
    /// Verify step's CurrentValue is asserted against this anchor.
    /// </summary>
    public static Task<TaskExecutionItem> Generate(IMediator mediator, TaskTemplate template) =>
        mediator.Send(new GenerateExecutionItem.Request
        {
            Id = Guid.NewGuid(), TaskId = Guid.NewGuid(), TaskTemplate = template,
            Target = new TaskTargetDetails
            {
                Id = Guid.NewGuid(), Type = TaskTargetEnum.Inventory, Identifier = "DOOR-1", Access = new() { "area-1" },
                Anchors = new() { new AnchorDetailItem { AnchorId = AnchorId, Name = "Colour", Value = "Red" } }
            }
        });

    [Fact]
    public async Task GenerateExecutionItem_gives_every_action_its_payload()
    {
        var item = await Generate(Mediator(), Template());

        var steps = item.Sections.Single().Steps;
        // Indexes follow the template's Order: 0 Check, 1 Verify, 2 Photo, 3 File, 4 Inventory, 5
        // AssignTag, 6 End.
        Assert.Equal("Is the door intact?", steps[0].ExecutionItem["question"]!.ToString());
        Assert.Equal("Describe the door", steps[0].ConditionalSteps.Single().Step.ExecutionItem["statement"]!.ToString());
        Assert.Equal(ActionTypeEnum.Geolocate, steps[0].ConditionalSections.Single().Section.Steps.Single().ActionType);
        Assert.NotNull(steps[0].ConditionalSections.Single().Section.Steps.Single().ExecutionItem);
        // A freshly generated exception is not triggered, even though its condition is a yes
        // answer, because no answer has been given yet.
        Assert.False(steps[0].Exceptions.Single().Triggered);
        var verify = steps[1].ExecutionItem.ToObject<VerifyActionExecution>();
        Assert.Equal("Red", verify.CurrentValue);
        Assert.True(verify.RaiseFlagWhenChanged);
        Assert.Equal("Door", steps[2].ExecutionItem["category"]!.ToString());
        Assert.Equal("Plans", steps[3].ExecutionItem["category"]!.ToString());
        Assert.True(steps[4].ExecutionItem.ToObject<InventoryActionExecution>().Anchors.Single().Required);
        // Only the presence of the tagId key in the AssignTag payload is checked, not its value.
        Assert.True(steps[5].ExecutionItem.ContainsKey("tagId"));
        // End was built with a null definition, and its execution item stays null.
        Assert.Null(steps[6].ExecutionItem);
        // The step serialises its action type under the camel-cased key "actionType" as the enum's
        // name, not as a number.
        Assert.Equal("Verify", JObject.FromObject(steps[1])["actionType"]!.ToString());
    }

    [Fact]
    public async Task ValidateTemplate_passes_a_good_template_and_gathers_every_failure_of_a_bad_one()
    {
        var mediator = Mediator();
        // Passing means no exception. The handler reports failures by throwing ValidationException
        // rather than returning them.
        await mediator.Send(new ValidateTemplate.Request(Template()));

        var bad = Template();
        // Each change below should produce its own message, and the single ValidationException
        // must gather all of them. The empty Verify definition has no anchorId, so it is judged as
        // an adhoc item that needs a name and a data type.
        bad.Name = null;
        var steps = bad.Sections[0].Steps;
        steps[0].ConditionalSteps[0].Condition = JObject.FromObject(new { answer = (bool?)null });
        steps[1].ActionDefinition = JObject.FromObject(new { });
        steps[2].ActionDefinition = JObject.FromObject(new { description = "Front" });
        steps[0].Exceptions[0].Name = "";
        steps[5].Order = 0;
        var error = await Assert.ThrowsAsync<ValidationException>(() => mediator.Send(new ValidateTemplate.Request(bad)));
        var messages = error.Errors.Select(e => e.ErrorMessage).ToList();
        // The template's own Name message is told apart from a section's by excluding messages
        // that mention "Section".
        Assert.Contains(messages, m => m.Contains("Name") && !m.Contains("Section"));
        Assert.Contains(messages, m => m.Contains("(Question) - The condition to trigger further action is missing"));
        Assert.Contains(messages, m => m.Contains("Adhoc definition needs a name"));
        Assert.Contains(messages, m => m.Contains("Adhoc definition needs a data type"));
        Assert.Contains(messages, m => m.Contains("(Photo) - Category cannot be empty"));
        Assert.Contains(messages, m => m.Contains("(Exception) - Name cannot be empty"));
        Assert.Contains(messages, m => m.Contains("'Order' must be greater than '0'"));
    }

    [Fact]
    public async Task Executed_steps_are_validated_by_their_action_type()
    {
        var mediator = Mediator();
        var item = await Generate(mediator, Template());
        var section = item.Sections[0];
        var steps = section.Steps;
        var comment = steps[0].ConditionalSteps[0].Step;
        var geolocate = steps[0].ConditionalSections[0].Section.Steps[0];

        // Freshly generated required steps are not answered yet; the anchor-linked Verify needs no data type.
        Assert.Single(await mediator.Send(new ValidateVerifyExecution.Request(section, steps[1])));
        // The counts are how many failures each validator reports for an unanswered step of its
        // type. They change if a validator gains or drops a rule.
        Assert.Equal(3, (await mediator.Send(new ValidatePhotoExecution.Request(section, steps[2]))).Count);
        Assert.Equal(3, (await mediator.Send(new ValidateFileExecution.Request(section, steps[3]))).Count);
        Assert.Equal(4, (await mediator.Send(new ValidateInventoryExecution.Request(section, steps[4]))).Count);
        Assert.Single(await mediator.Send(new ValidateCommentExecution.Request(section, comment)));
        Assert.Equal(2, (await mediator.Send(new ValidateGeolocateExecution.Request(section, geolocate))).Count);

        // Verify needs only isVerified, because its current value was filled in from the anchor at
        // generation.
        steps[1].ExecutionItem["isVerified"] = true;
        // The Photo and File payloads are replaced whole, so every field their validators check is
        // set.
        steps[2].ExecutionItem = JObject.FromObject(new PhotoActionExecution { Category = "Door", Description = "Front", FileId = "f", FileName = "a.jpg", ContentType = "image/jpeg" });
        steps[3].ExecutionItem = JObject.FromObject(new FileActionExecution { Category = "Plans", Description = "Door plan", FileId = "f", FileName = "a.pdf", ContentType = "application/pdf" });
        // The anchor's Value "Blue" differs from the target's "Red", yet validation still passes,
        // so a changed value is not a failure here.
        steps[4].ExecutionItem = JObject.FromObject(new InventoryActionExecution { Identifier = "DOOR-2", Area = "North", Division = "Doors", Anchors = new() { new InventoryAnchorExecution { Id = AnchorId, Required = true, Value = "Blue" } } });
        comment.ExecutionItem["comment"] = "Scratched";
        // Coordinates are carried as strings.
        geolocate.ExecutionItem = JObject.FromObject(new GeolocateActionExecution { Latitude = "51.5", Longitude = "-0.1" });
        Assert.Empty(await mediator.Send(new ValidateVerifyExecution.Request(section, steps[1])));
        Assert.Empty(await mediator.Send(new ValidatePhotoExecution.Request(section, steps[2])));
        Assert.Empty(await mediator.Send(new ValidateFileExecution.Request(section, steps[3])));
        Assert.Empty(await mediator.Send(new ValidateInventoryExecution.Request(section, steps[4])));
        Assert.Empty(await mediator.Send(new ValidateCommentExecution.Request(section, comment)));
        Assert.Empty(await mediator.Send(new ValidateGeolocateExecution.Request(section, geolocate)));
    }

    [Fact]
    public async Task Verify_execution_rules_for_adhoc_items_and_wrong_data()
    {
        var mediator = Mediator();
        var section = new TaskExecutionSection { Name = "S" };
        // A hand-built step with no template behind it, so its Verify payload is not tied to an
        // anchor and the adhoc rules apply.
        var step = new TaskExecutionStep { Order = 1, ActionType = ActionTypeEnum.Verify, IsRequired = true };

        // A Choice data type with no choices gives "no choices". IsVerified false with no updated
        // value gives "Updated value is required". Because a data type is set, its own message is
        // absent.
        step.ExecutionItem = JObject.FromObject(new VerifyActionExecution { Name = "Colour", DataType = AnchorTypeEnum.Choice, IsVerified = false });
        var messages = (await mediator.Send(new ValidateVerifyExecution.Request(section, step))).Select(f => f.ErrorMessage).ToList();
        Assert.Contains(messages, m => m.Contains("no choices"));
        Assert.Contains(messages, m => m.Contains("Updated value is required"));
        Assert.DoesNotContain(messages, m => m.Contains("needs a data type"));

        // IsUnknown excuses the missing updated value, but without a DataType the adhoc item still
        // needs one.
        step.ExecutionItem = JObject.FromObject(new VerifyActionExecution { Name = "Colour", IsVerified = false, IsUnknown = true });
        messages = (await mediator.Send(new ValidateVerifyExecution.Request(section, step))).Select(f => f.ErrorMessage).ToList();
        Assert.Contains(messages, m => m.Contains("needs a data type"));
        Assert.DoesNotContain(messages, m => m.Contains("Updated value is required"));

        // A payload that cannot be read as VerifyActionExecution (a string where a bool is
        // expected) gives one generic failure in place of the field rules.
        step.ExecutionItem = JObject.Parse("{\"isVerified\":\"not a bool\"}");
        Assert.Equal("Execution Result is Invalid", (await mediator.Send(new ValidateVerifyExecution.Request(section, step))).Single().ErrorMessage);
    }

    [Fact]
    public async Task Conditions_are_checked_by_the_owning_step_type()
    {
        var mediator = Mediator();
        var section = new TaskTemplateSection { Name = "S" };
        var check = Step(1, ActionTypeEnum.Check, new { question = "Q" });
        var verify = Step(2, ActionTypeEnum.Verify, new { anchorId = AnchorId });

        // For a Check step, answer=true passes, an empty condition gives one failure, and a null
        // condition gives "Template Definition is Invalid".
        Assert.Empty(await mediator.Send(new ValidateCondition.Request(section, check, JObject.FromObject(new { answer = true }))));
        Assert.Single(await mediator.Send(new ValidateCondition.Request(section, check, new JObject())));
        Assert.Equal("Template Definition is Invalid", (await mediator.Send(new ValidateCondition.Request(section, check, null))).Single().ErrorMessage);
        // A Verify condition needs both an operator and a value, so an empty object fails twice.
        Assert.Equal(2, (await mediator.Send(new ValidateCondition.Request(section, verify, new JObject()))).Count);
        Assert.Empty(await mediator.Send(new ValidateCondition.Request(section, verify, JObject.FromObject(new { @operator = "Equals", value = "Red" }))));
        // A Comment step's condition is not checked at all; even null gives no failures.
        Assert.Empty(await mediator.Send(new ValidateCondition.Request(section, Step(3, ActionTypeEnum.Comment, new { statement = "x" }), null)));
    }

    [Fact]
    public async Task Exceptions_need_name_description_and_a_valid_condition()
    {
        var mediator = Mediator();
        var section = new TaskTemplateSection { Name = "S" };
        var check = Step(1, ActionTypeEnum.Check, new { question = "Q" });

        // Failures come in this order: description, name, then condition. Each message carries a
        // context prefix before " - ", so the test keeps only the last part and trims "The" from
        // the condition message.
        var failures = await mediator.Send(new ValidateException.Request(section, check, new TaskTemplateExceptionDefinition { Condition = new JObject() }));
        Assert.Equal(new[] { "Description cannot be empty", "Name cannot be empty", "condition to trigger further action is missing" },
            failures.Select(f => f.ErrorMessage.Split(" - ").Last().Replace("The condition", "condition")));
        // With a name, a description and a valid Check condition, the exception passes with no
        // failures.
        Assert.Empty(await mediator.Send(new ValidateException.Request(section, check,
            new TaskTemplateExceptionDefinition { Name = "N", Description = "D", Condition = JObject.FromObject(new { answer = true }) })));
    }
}
