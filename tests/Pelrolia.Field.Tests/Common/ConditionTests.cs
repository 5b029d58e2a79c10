/*
 * Unit tests of CheckCondition, the rule by which a Check or Verify step's view model decides
 * whether a condition object matches its current answer. Each test builds the view model directly
 * from a TaskExecutionStep, with no app running.
 */
using Newtonsoft.Json.Linq;
using Pelrolia.Field.Common.Tasks.Actions.Check;
using Pelrolia.Field.Common.Tasks.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Xunit;

namespace Pelrolia.Field.Tests.Common;

/// <summary>The rules that show conditional steps, sections and exceptions: CheckCondition of a Check and of a Verify step.</summary>
public class ConditionTests
{
    /// <summary>
    /// A Check condition carries only an answer: true, false or null.
    /// </summary>
    static readonly JObject Yes = JObject.Parse("{answer:true}"), No = JObject.Parse("{answer:false}"), NoAnswer = JObject.Parse("{answer:null}");

    /// <summary>
    /// The execution object is turned into a JObject, the form in which a step holds its answers.
    /// </summary>
    static TaskExecutionStep Step(ActionTypeEnum type, object execution) => new() { ActionType = type, ExecutionItem = JObject.FromObject(execution) };

    /// <summary>
    /// A Verify condition: an operator string and the value to compare with.
    /// </summary>
    static JObject Is(string op, string value) => JObject.FromObject(new { @operator = op, value });

    [Fact]
    public void Check_condition_matches_the_answer_given_or_restored_only()
    {
        var check = new CheckActionViewModel(Step(ActionTypeEnum.Check, new CheckActionExecution { Question = "Is it safe?" }));
        // With no answer yet, no condition matches, not even answer:null.
        Assert.False(check.CheckCondition(Yes) || check.CheckCondition(No) || check.CheckCondition(NoAnswer));

        check.SetAnswerToYesCommand.Execute(null);
        Assert.Equal((true, false, false), (check.CheckCondition(Yes), check.CheckCondition(No), check.CheckCondition(NoAnswer)));

        check.SetAnswerToNoCommand.Execute(null);
        Assert.Equal((false, true, false), (check.CheckCondition(Yes), check.CheckCondition(No), check.CheckCondition(NoAnswer)));

        // An answer already present in the execution counts like one given through the commands.
        var restored = new CheckActionViewModel(Step(ActionTypeEnum.Check, new CheckActionExecution { Question = "Is it safe?", Answer = false }));
        Assert.Equal((false, true), (restored.CheckCondition(Yes), restored.CheckCondition(No)));
    }

    [Fact]
    public void Verify_condition_compares_the_updated_value_ignoring_case()
    {
        var verify = new VerifyActionViewModel(Step(ActionTypeEnum.Verify, new VerifyActionExecution { Name = "Model", DataType = AnchorTypeEnum.Text, CurrentValue = "Heater 400" }));
        // Nothing entered: "=" fails and "!=" holds.
        Assert.Equal((false, true), (verify.CheckCondition(Is("=", "Boiler X")), verify.CheckCondition(Is("!=", "Boiler X"))));

        // Comparison ignores case: "boiler x" matches "=" against "Boiler X" and fails "!="
        // against "BOILER X".
        verify.UpdatedValue = "boiler x";
        Assert.Equal((true, false), (verify.CheckCondition(Is("=", "Boiler X")), verify.CheckCondition(Is("!=", "BOILER X"))));
        // Only the updated value is compared, so "!=" holds against the current value Heater 400,
        // and ">" does not match.
        Assert.True(verify.CheckCondition(Is("!=", "Heater 400")));
        Assert.False(verify.CheckCondition(Is(">", "A")));

        // Once the step is marked unknown, it behaves as if nothing had been entered.
        verify.IsUnknown = true;
        Assert.Equal((false, true), (verify.CheckCondition(Is("=", "Boiler X")), verify.CheckCondition(Is("!=", "Boiler X"))));
    }
}
