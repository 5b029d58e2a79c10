/*
 * Wraps a conditional step model for binding. It copies the condition and triggered flag into
 * properties and builds a child TaskExecutionStepViewModel for the nested step. It re-raises that
 * child's StepUpdated event as ConditionalStepUpdated, so owners hear about edits inside the
 * nested step. Validity and completion checks pass straight to the child, and Save builds a fresh
 * model from the current property values.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.ComponentModel;
using CommunityToolkit.Maui.Core;

namespace Pelrolia.Field.Common.Tasks.ExecutionStep;

public class ConditionalStepViewModel : ObservableObject
{
    private TaskExecutionStepViewModel _step;
    private bool _triggered;

    public event PropertyChangedEventHandler ConditionalStepUpdated;

    public ConditionalStepViewModel(
        TaskExecutionConditionalStep conditionalStep, IMediator mediator,
        ILogger<TaskExecutionStepViewModel> logger, IPopupService popupService)
    {
        Condition = conditionalStep.Condition;
        Triggered = conditionalStep.Triggered;
        Step = new TaskExecutionStepViewModel(conditionalStep.Step, mediator, logger, popupService);
        Step.StepUpdated += StepUpdated;
    }

    private void StepUpdated(object? sender, PropertyChangedEventArgs e)
    {
        // The nested step's sender and arguments pass through unchanged, so listeners see the
        // nested step as the source, not this wrapper.
        ConditionalStepUpdated?.Invoke(sender, e);
    }

    public JObject Condition { get; set; }

    public TaskExecutionStepViewModel Step
    {
        get => _step;
        set => SetProperty(ref _step, value);
    }

    public bool Triggered
    {
        get => _triggered;
        set => SetProperty(ref _triggered, value);
    }

    public bool IsValid()
    {
        return Step.IsValid();
    }

    public bool CanComplete()
    {
        return Step.CanComplete();
    }

    /// <summary>
    /// Condition is assigned by reference, so the saved model shares the same JObject instance as
    /// this view model rather than a copy.
    /// </summary>
    public TaskExecutionConditionalStep Save()
    {
        var model = new TaskExecutionConditionalStep()
        {
            Condition = Condition,
            Triggered = Triggered,
            Step = Step.Save()
        };

        return model;
    }
}
