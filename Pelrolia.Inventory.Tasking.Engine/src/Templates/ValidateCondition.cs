/*
 * Checks one step's condition from a task template as a MediatR request whose handler returns a
 * list of validation failures. The handler picks a validator by the step's action type, converts
 * the raw condition JSON to the matching definition class, and runs FluentValidation on it;
 * failure messages name the section and step order. Action types other than Check and Verify
 * return an empty list, so their conditions pass unchecked.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using FluentValidation.Results;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Check;
using Pelrolia.Inventory.Tasking.Engine.Templates.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Newtonsoft.Json.Linq;

namespace Pelrolia.Inventory.Tasking.Engine.Templates
{
    public static class ValidateCondition
    {
        /// <summary>
        /// Section appears only in messages, while Step drives the handler's switch and the
        /// messages; Condition is the JObject to check.
        /// </summary>
        public class Request : IRequest<List<ValidationFailure>>
        {
            public Request(TaskTemplateSection section, TaskTemplateStep step, JObject condition)
            {
                Section = section;
                Step = step;
                Condition = condition;
            }

            public TaskTemplateStep Step { get; set; }
            public TaskTemplateSection Section { get; set; }
            public JObject Condition { get; set; }
        }

        /// <summary>
        /// Section name and step order are put into the message so that an author can find the bad
        /// branch. NotEmpty rejects a null Answer; on a bool? it keeps false, so a branch may
        /// trigger on a no.
        /// </summary>
        public class CheckConditionValidator : AbstractValidator<CheckConditionDefinition>
        {
            public CheckConditionValidator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Answer).NotEmpty().WithMessage(
                    $"Section {section.Name}, Step {step.Order} (Question) - The condition to trigger further action is missing");
            }
        }

        /// <summary>
        /// Both rules run independently, so a condition missing both operator and value yields two
        /// failures. NotEmpty rejects null, empty or default values.
        /// </summary>
        public class VerifyConditionValidator : AbstractValidator<VerifyConditionDefinition>
        {
            public VerifyConditionValidator(TaskTemplateSection section, TaskTemplateStep step)
            {
                RuleFor(x => x.Operator).NotEmpty().WithMessage(
                    $"Section {section.Name}, Step {step.Order} (Verify) - Operation to trigger further action is missing (ie: Equals, Not Equals)");
                RuleFor(x => x.Value).NotEmpty().WithMessage(
                    $"Section {section.Name}, Step {step.Order} (Verify) - Value to compare to trigger further action is missing");
            }
        }

        public class Handler : IRequestHandler<Request, List<ValidationFailure>>
        {
            /// <summary>
            /// Validators are built on each call because their messages embed this request's
            /// section and step.
            /// </summary>
            public async Task<List<ValidationFailure>> Handle(Request request, CancellationToken cancellationToken)
            {
                switch (request.Step.ActionType)
                {
                    case ActionTypeEnum.Check:
                        var checkValidator = new CheckConditionValidator(request.Section, request.Step);

                        CheckConditionDefinition checkDefinition;
                        // Any exception from the conversion, including the one thrown when
                        // Condition is null, becomes a single failure keyed by step order and
                        // Question, with the raw condition as attempted value. No validation runs
                        // in that case.
                        try
                        {
                            checkDefinition = request.Condition.ToObject<CheckConditionDefinition>();
                        }
                        catch (System.Exception)
                        {
                            return new List<ValidationFailure>
                            {
                                new ValidationFailure(
                                    $"Step {request.Step.Order} - Question",
                                    "Template Definition is Invalid",
                                    request.Condition)
                            };
                        }

                        // Returns FluentValidation's Errors list directly, which is empty when the
                        // condition is valid.
                        var checkResult = await checkValidator.ValidateAsync(checkDefinition, cancellationToken);

                        return checkResult.Errors;
                    case ActionTypeEnum.Verify:
                        var verifyValidator = new VerifyConditionValidator(request.Section, request.Step);

                        VerifyConditionDefinition verifyDefinition;
                        // Uses the same conversion guard as the Check branch, keyed by Verify
                        // instead.
                        try
                        {
                            verifyDefinition = request.Condition.ToObject<VerifyConditionDefinition>();
                        }
                        catch (System.Exception)
                        {
                            return new List<ValidationFailure>
                            {
                                new ValidationFailure(
                                    $"Step {request.Step.Order} - Verify",
                                    "Template Definition is Invalid",
                                    request.Condition)
                            };
                        }

                        var verifyResult = await verifyValidator.ValidateAsync(verifyDefinition, cancellationToken);

                        return verifyResult.Errors;
                    // Example: a step of any other action type returns no failures with any
                    // condition, even null.
                    default:
                        return new List<ValidationFailure>();
                }
            }
        }
    }
}
