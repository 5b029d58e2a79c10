/*
 * Searches an execution item's tree of sections and steps: one walk collects the steps of a given
 * action type, the other collects triggered exceptions. Both walks go from the item to its
 * sections and then to their steps, and then recurse depth first into conditional sections and
 * conditional steps. They only enter branches whose Triggered flag is true, so content behind an
 * untriggered branch is never returned. Each call builds new lists and leaves the model unchanged.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;

namespace Pelrolia.Inventory.Tasking.Engine.Execution
{
    public static class ExecutionItemHelpers
    {
        /// <summary>
        /// Public entry point; the section and step overloads are private. Example: a step A of the
        /// wanted type, with a triggered conditional step B and an untriggered conditional step C
        /// of the same type, yields [A, B].
        /// </summary>
        public static List<TaskExecutionStep> FindTaskExecutionActions(this TaskExecutionItem executionItem, ActionTypeEnum action)
        {
            return executionItem.Sections.SelectMany(x => x.FindTaskExecutionActions(action)).ToList();
        }

        private static List<TaskExecutionStep> FindTaskExecutionActions(this TaskExecutionSection section, ActionTypeEnum action)
        {
            return section.Steps.SelectMany(x => x.FindTaskExecutionActions(action)).ToList();
        }

        private static List<TaskExecutionStep> FindTaskExecutionActions(this TaskExecutionStep step, ActionTypeEnum action)
        {
            var result = new List<TaskExecutionStep>();

            // The step is added before any matches from its branches, so results come in
            // pre-order: the parent first, then matches from conditional sections, then matches
            // from conditional steps.
            if (step.ActionType == action)
            {
                result.Add(step);
            }

            foreach (var conditionalSection in step.ConditionalSections)
            {
                if (conditionalSection.Triggered)
                {
                    result.AddRange(conditionalSection.Section.FindTaskExecutionActions(action));
                }
            }

            foreach (var conditionalStep in step.ConditionalSteps)
            {
                if (conditionalStep.Triggered)
                {
                    result.AddRange(conditionalStep.Step.FindTaskExecutionActions(action));
                }
            }

            return result;
        }

        public static List<TaskExecutionException> FindExceptions(this TaskExecutionItem executionItem)
        {
            return executionItem.Sections.SelectMany(x => x.FindExceptions()).ToList();
        }

        private static List<TaskExecutionException> FindExceptions(this TaskExecutionSection section)
        {
            return section.Steps.SelectMany(x => x.FindExceptions()).ToList();
        }

        private static List<TaskExecutionException> FindExceptions(this TaskExecutionStep step)
        {
            // Only exceptions with Triggered set are taken; IsCleared is not checked, so cleared
            // exceptions still appear in the result.
            var exceptions = step.Exceptions.Where(x => x.Triggered).ToList();

            foreach (var conditionalSection in step.ConditionalSections)
            {
                if (conditionalSection.Triggered)
                {
                    exceptions.AddRange(conditionalSection.Section.FindExceptions());
                }
            }

            foreach (var conditionalStep in step.ConditionalSteps)
            {
                if (conditionalStep.Triggered)
                {
                    exceptions.AddRange(conditionalStep.Step.FindExceptions());
                }
            }

            return exceptions;
        }
    }
}
