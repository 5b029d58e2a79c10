/*
 * Wraps one conditional section of a running task for binding. It copies the condition and
 * triggered flag, and builds a nested section view model that is not top-level. It re-raises that
 * section's property changes through ConditionalSectionUpdated. Validity and completion checks
 * come from the nested section's steps, and Save builds a new conditional section from the current
 * state.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace Pelrolia.Field.Common.Tasks.ExecutionSection;

public class ConditionalSectionViewModel : ObservableObject
{

    private TaskSectionViewModel _section;
    public event PropertyChangedEventHandler ConditionalSectionUpdated;

    public ConditionalSectionViewModel(TaskExecutionConditionalSection conditionalSection, IMediator mediator, ILogger<TaskExecutionStepViewModel> logger, IPopupService popupService)
    {
        Condition = conditionalSection.Condition;
        Triggered = conditionalSection.Triggered;
        Section = new TaskSectionViewModel(conditionalSection.Section, mediator, logger, popupService);
        Section.IsTopLevel = false;
        Section.PropertyChanged += SectionUpdated;
    }

    private void SectionUpdated(object sender, PropertyChangedEventArgs e)
    {
        // The sender passed on is the nested section, not this wrapper.
        ConditionalSectionUpdated?.Invoke(sender, e);
    }

    public JObject Condition { get; set; }
    public TaskSectionViewModel Section
    {
        get => _section;
        set => SetProperty(ref _section, value);
    }

    private bool _triggered;
    public bool Triggered
    {
        get => _triggered;
        set => SetProperty(ref _triggered, value);
    }


    public bool IsValid()
    {
        // With no steps, All yields true, so an empty section counts as valid.
        return Section.Steps.All(x => x.IsValid());
    }

    /// <summary>
    /// Needs at least one step that can complete and every step valid, so an empty section returns
    /// false.
    /// </summary>
    public bool CanComplete()
    {
        var atLeastOneAction = false;
        foreach (var step in Section.Steps)
        {
            if (step.CanComplete())
            {
                atLeastOneAction = true;
            }
        }

        var hasAction = atLeastOneAction == true;

        var allValid = true;
        foreach (var step in Section.Steps)
        {
            if (!step.IsValid())
            {
                allValid = false;
            }
        }
        return hasAction && allValid;
    }

    public TaskExecutionConditionalSection Save()
    {
        var conditionalSection = new TaskExecutionConditionalSection();
        // The same JObject instance is passed back unchanged.
        conditionalSection.Condition = Condition;
        conditionalSection.Triggered = Triggered;
        conditionalSection.Section = Section.Save();

        return conditionalSection;
    }

}
