/*
 * Presents one TaskExecutionSection and its steps: the constructor wraps each step in a
 * TaskExecutionStepViewModel and listens to its StepUpdated event. Each step update is forwarded
 * through this class's own PropertyChanged event, and then the completion flags are recomputed.
 * Save rebuilds a plain section from the name, the description and each step's Save result.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Core;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using Colors = Microsoft.Maui.Graphics.Colors;

namespace Pelrolia.Field.Common.Tasks.ExecutionSection
{
    public partial class TaskSectionViewModel : ObservableObject
    {

        [ObservableProperty] private bool isComplete;
        [ObservableProperty] public bool isNotComplete;
        [ObservableProperty] private bool isExpanded;
        [ObservableProperty] private bool isNotExpanded;
        
        [ObservableProperty] private string name;
        [ObservableProperty] private string description;
        [ObservableProperty] private Color statusColor;
        [ObservableProperty] private bool isTopLevel;
        
        
        [ObservableProperty] private ObservableCollection<TaskExecutionStepViewModel> steps;
        
        /// <summary>
        /// Declared without new, so it hides ObservableObject's event; generated property setters
        /// raise the base event, so updating IsComplete here does not re-trigger the parent's save.
        /// </summary>
        public event PropertyChangedEventHandler? PropertyChanged;
        private void StepUpdated(object? sender, PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(sender, e);
            // All returns true for an empty Steps list, so a section without steps counts as
            // complete.
            IsComplete = Steps.All(x => x.IsValid());
            IsNotComplete = !IsComplete;
        }

        public TaskSectionViewModel(TaskExecutionSection section, IMediator mediator,  ILogger<TaskExecutionStepViewModel> logger, IPopupService popupService)
        {
            Name = section.Name;
            Description = section.Description;
            // Starts collapsed and incomplete until the first step update or CanComplete call
            // recomputes completion.
            IsNotExpanded = true;
            IsNotComplete = true;
            IsTopLevel = true;

            Steps = new ObservableCollection<TaskExecutionStepViewModel>();

            foreach (var executionStep in section.Steps)
            {
                var newExecutionStep = new TaskExecutionStepViewModel(executionStep, mediator,logger,popupService);
                newExecutionStep.StepUpdated += StepUpdated;
                Steps.Add(newExecutionStep);
            }
        }

        public TaskExecutionSection Save()
        {
            var section = new TaskExecutionSection
            {
                Name = Name, Description = Description, Steps = new List<TaskExecutionStep>(),
            };

            foreach (var step in Steps)
            {
                section.Steps.Add(step.Save());
            }

            return section;
        }

        [RelayCommand]
        private void ToggleExpand()
        {
            IsExpanded = !IsExpanded;
            // Keeps the two expansion flags complementary for bindings that need the inverse.
            IsNotExpanded = !IsExpanded;
        }

        /// <summary>
        /// True only when at least one step can complete and every step is valid; for example,
        /// three valid steps with none completeable give false while IsComplete is true. Empty
        /// Steps gives false.
        /// </summary>
        public bool CanComplete()
        {
            IsComplete = Steps.All(x => x.IsValid());
            IsNotComplete = !IsComplete;
            
            var isAnyStepCompleteable = false;
            foreach (var step in Steps)
            {
                if(step.CanComplete())
                {
                    isAnyStepCompleteable = true;
                }
            }

            var areAllStepsValid = true;
            foreach (var step in Steps)
            {
                if (!step.IsValid())
                {
                    areAllStepsValid = false;
                }
            }
            
            var canComplete = isAnyStepCompleteable && areAllStepsValid;
            // The color follows IsComplete, not the returned value, so a section can show green
            // while returning false.
            StatusColor = IsComplete ? ColorHelper.Green : ColorHelper.Red;
            return canComplete;
        }
    }
}
