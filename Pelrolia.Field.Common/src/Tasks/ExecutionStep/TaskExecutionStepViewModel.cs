/*
 * Wraps one task execution step for the UI: the constructor picks an action view model by the
 * step's action type, builds view models for the step's exceptions, conditional sections and
 * conditional steps, and routes their change events into one handler. That handler marks the
 * action touched, re-raises the change as StepUpdated and re-evaluates every dependent item's
 * condition against the action's current state. IsValid and CanComplete consider only triggered
 * sections and steps, while Save writes out every child whatever its triggered state.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Field.Common.Tasks.Actions;
using Pelrolia.Field.Common.Tasks.Actions.AssignTag;
using Pelrolia.Field.Common.Tasks.Actions.Check;
using Pelrolia.Field.Common.Tasks.Actions.Comment;
using Pelrolia.Field.Common.Tasks.Actions.End;
using Pelrolia.Field.Common.Tasks.Actions.File;
using Pelrolia.Field.Common.Tasks.Actions.Geolocate;
using Pelrolia.Field.Common.Tasks.Actions.Inventory;
using Pelrolia.Field.Common.Tasks.Actions.Photo;
using Pelrolia.Field.Common.Tasks.Actions.Verify;
using Pelrolia.Field.Common.Tasks.ExecutionSection;
using Pelrolia.Field.Common.Tasks.Exceptions;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Pelrolia.Field.Common.Tasks.ExecutionStep;

public partial class TaskExecutionStepViewModel : ObservableObject
{

    /// <summary>
    /// Set in every branch of the constructor that does not throw; all other members read it
    /// without a null check.
    /// </summary>
    [ObservableProperty] private IExecutionAction item;
    [ObservableProperty] private ObservableCollection<ConditionalStepViewModel> conditionalSteps;
    [ObservableProperty] private ObservableCollection<ConditionalSectionViewModel> conditionalSections;
    [ObservableProperty] private ObservableCollection<TaskExecutionExceptionViewModel> exceptions;

    public TaskExecutionStepViewModel(TaskExecutionStep step, IMediator mediator, ILogger<TaskExecutionStepViewModel> logger, IPopupService popupService)
    {
        // Every branch except End subscribes ActionUpdated; Inventory raises DataUpdated rather
        // than PropertyChanged. An unlisted action type throws, so no view model is built for it.
        switch (step.ActionType)
        {
            case ActionTypeEnum.Geolocate:
                var geolocateViewModel = new GeolocateActionViewModel(step, mediator);
                geolocateViewModel.PropertyChanged += ActionUpdated;
                Item = geolocateViewModel;
                break;

            case ActionTypeEnum.AssignTag:
                var assignTagViewModel = new AssignTagViewModel(step, mediator, popupService);
                assignTagViewModel.PropertyChanged += ActionUpdated;
                Item = assignTagViewModel;
                break;

            case ActionTypeEnum.Check:
                var checkActionViewModel = new CheckActionViewModel(step);
                checkActionViewModel.PropertyChanged += ActionUpdated;
                Item = checkActionViewModel;
                break;

            case ActionTypeEnum.Verify:
                var verifyActionViewModel = new VerifyActionViewModel(step);
                verifyActionViewModel.PropertyChanged += ActionUpdated;
                Item = verifyActionViewModel;
                break;

            case ActionTypeEnum.Photo:
                var photoActionViewModel = new PhotoActionViewModel(step, logger);
                photoActionViewModel.PropertyChanged += ActionUpdated;
                Item = photoActionViewModel;
                break;

            case ActionTypeEnum.File:
                var fileActionViewModel = new FileActionViewModel(step, logger);
                fileActionViewModel.PropertyChanged += ActionUpdated;
                Item = fileActionViewModel;
                break;

            case ActionTypeEnum.Comment:
                var commentActionViewModel = new CommentActionViewModel(step);
                commentActionViewModel.PropertyChanged += ActionUpdated;
                Item = commentActionViewModel;
                break;

            case ActionTypeEnum.Inventory:
                var inventoryActionViewModel = new InventoryActionViewModel(step);
                inventoryActionViewModel.DataUpdated += ActionUpdated;
                Item = inventoryActionViewModel;
                break;

            // No handler is attached, so an End action never marks itself touched or re-checks
            // conditions, though it still lets CanComplete return true.
            case ActionTypeEnum.End:
                var endActionViewModel = new EndActionViewModel(step);
                Item = endActionViewModel;
                break;


            default:
                throw new ArgumentOutOfRangeException();
        }

        // The constructor never calls CheckConditions, so each Triggered value is whatever its
        // child view model starts with until the first change event arrives.
        Exceptions = [];

        foreach (var exception in step.Exceptions)
        {
            Exceptions.Add(new TaskExecutionExceptionViewModel(exception));
        }

        ConditionalSections = [];

        foreach (var conditionalSection in step.ConditionalSections)
        {
            var conditionalSectionViewModel = new ConditionalSectionViewModel(conditionalSection, mediator, logger, popupService);
            // Changes inside a section also run ActionUpdated, so editing a section marks this
            // step's action touched and re-evaluates all conditions.
            conditionalSectionViewModel.ConditionalSectionUpdated += ActionUpdated;
            ConditionalSections.Add(conditionalSectionViewModel);
        }

        ConditionalSteps = [];

        foreach (var conditionalStep in step.ConditionalSteps)
        {
            var conditionalStepViewModel = new ConditionalStepViewModel(conditionalStep, mediator, logger, popupService);
            conditionalStepViewModel.ConditionalStepUpdated += ActionUpdated;
            ConditionalSteps.Add(conditionalStepViewModel);
        }
    }

    /// <summary>
    /// Raised with the original sender and event args, so subscribers see the inner view model that
    /// changed rather than this step.
    /// </summary>
    public event PropertyChangedEventHandler? StepUpdated;

    private void ActionUpdated(object? sender, PropertyChangedEventArgs e)
    {
        // Listeners to StepUpdated already see IsTouched set, but Triggered values are refreshed
        // only after they return, so during the event they still hold the previous results.
        this.Item.IsTouched = true;
        StepUpdated?.Invoke(sender, e);
        CheckConditions();
    }

    private void CheckConditions()
    {
        // Each result overwrites Triggered, so an item can switch off again when the action's
        // answer changes.
        foreach (TaskExecutionExceptionViewModel exception in Exceptions)
            exception.Triggered = this.Item.CheckCondition(exception.Condition);

        foreach (ConditionalSectionViewModel section in ConditionalSections)
            section.Triggered = this.Item.CheckCondition(section.Condition);

        foreach (ConditionalStepViewModel step in ConditionalSteps)
            step.Triggered = this.Item.CheckCondition(step.Condition);
    }

    public bool IsValid()
    {
        // All three checks must pass. Untriggered sections and steps are skipped whatever they
        // contain, and the loops do not stop at the first failure, so every triggered child's
        // IsValid runs.
        bool actionIsValid = this.Item.IsValid();

        bool conditionalSectionsAreValid = true;

        foreach (var section in ConditionalSections.Where(x => x.Triggered == true))
            if (!section.IsValid())
                conditionalSectionsAreValid = false;

        bool conditionalStepsAreValid = true;

        foreach (var step in ConditionalSteps.Where(x => x.Triggered == true))
            if (!step.IsValid())
                conditionalStepsAreValid = false;

        return actionIsValid && conditionalSectionsAreValid && conditionalStepsAreValid;
    }

    public bool CanComplete()
    {
        // Unlike IsValid this is an any-of test: a Check step whose two triggered sections include
        // one that can complete returns true, as does an End step with no children.
        bool selfComplete = Item.Action == ActionTypeEnum.End;

        bool conditionalSectionsCanComplete = false;

        foreach (var section in ConditionalSections.Where(x => x.Triggered == true))
            if (section.CanComplete()) conditionalSectionsCanComplete = true;

        bool conditionalStepsCanComplete = false;

        foreach (var step in ConditionalSteps.Where(x => x.Triggered == true))
            if (step.CanComplete()) conditionalStepsCanComplete = true;

        return selfComplete || conditionalStepsCanComplete || conditionalSectionsCanComplete;
    }

    public TaskExecutionStep Save()
    {
        // The action's own saved step is the container; children are appended to its collections
        // in view model order, untriggered ones included.
        var save = this.Item.Save();

        foreach (var exception in Exceptions)
            save.Exceptions.Add(exception.Save());

        foreach (var section in ConditionalSections)
            save.ConditionalSections.Add(section.Save());

        foreach (var step in ConditionalSteps)
            save.ConditionalSteps.Add(step.Save());

        return save;
    }
}
