/*
 * Wraps one TaskExecutionItem for editing: the constructor builds a TaskSectionViewModel per
 * section and subscribes to each. Every reported section change, and every change to this view
 * model's own properties, triggers Save. Save snapshots the item, plus each section's Save output,
 * into a TaskExecutionDirtyItem and writes it to Akavache's LocalMachine cache under
 * Task_Execution_{Id}. Nothing is saved or judged valid until a caller sets IsLoaded to true, so
 * changes made while the view model is being populated are not persisted.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Reactive.Linq;
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Core;
using Pelrolia.Field.Common.Tasks.ExecutionSection;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using MediatR;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Pelrolia.Field.Common.Tasks.ExecutionItem
{
    public partial class TaskExecutionViewModel : ObservableObject
    {
        private readonly ILogger<TaskExecutionStepViewModel> _logger;

        [ObservableProperty] private ObservableCollection<TaskSectionViewModel> sections;
        /// <summary>
        /// Gate for Save and IsValid; it starts false and nothing in this class sets it.
        /// </summary>
        public bool IsLoaded;
        public TaskExecutionViewModel(TaskExecutionItem executionItem, IMediator mediator, ILogger<TaskExecutionStepViewModel> logger, IPopupService popupService)
        {
            _logger = logger;
            ExecutionItem = executionItem;
            Sections = new ObservableCollection<TaskSectionViewModel>();
            foreach (var section in executionItem.Sections)
            {
                var sectionViewModel = new TaskSectionViewModel(section: section, mediator: mediator,logger, popupService);
                // This binds to the event that TaskSectionViewModel declares itself, which fires
                // when one of its steps reports an update, not to its generated property
                // notifications.
                sectionViewModel.PropertyChanged += SectionUpdated;
                Sections.Add(sectionViewModel);
            }
        }

        public TaskExecutionItem ExecutionItem { get; private set; }
        public DateTimeOffset StartedOn { get; set; }

        /// <summary>
        /// Hides ObservableObject's event; only SectionUpdated raises it, passing on the section's
        /// sender and args, while generated property changes still go through the base event.
        /// </summary>
        public new event PropertyChangedEventHandler? PropertyChanged;
        protected override async void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            await Save();
        }

        /// <summary>
        /// Returns null when not loaded or when saving throws; with readyToCommit the snapshot
        /// carries DateCompleted and is logged in full as JSON.
        /// </summary>
        public async Task<TaskExecutionDirtyItem?> Save(bool readyToCommit = false)
        {
            if (!IsLoaded)
            {
                return null;
            }

            try
            {
                var taskExecutionDirtyItem = new TaskExecutionDirtyItem
                {
                    Id = ExecutionItem.Id,
                    TaskId = ExecutionItem.TaskId,
                    TaskIdentifier = ExecutionItem.TaskIdentifier,
                    TaskTemplateId = ExecutionItem.TaskTemplateId,
                    TaskTemplateName = ExecutionItem.TaskTemplateName,
                    TaskTarget = ExecutionItem.TaskTarget,
                    DateCompleted = readyToCommit ? DateTimeOffset.Now : null,
                    StartDate = StartedOn,
                    DateUpdated = ExecutionItem.DateUpdated,
                    ReadyToCommit = readyToCommit,
                    Sections = new List<TaskExecutionSection>(),
                    IsTechnicianAdhoc = ExecutionItem.IsTechnicianAdhoc,
                };
                foreach (var section in Sections)
                {
                    taskExecutionDirtyItem.Sections.Add( section.Save());
                }

                if (readyToCommit)
                {
                    taskExecutionDirtyItem.DateCompleted = DateTimeOffset.Now;
                    _logger.LogInformation($"Cache Action | PERSISTING ITEM | Execution Item {ExecutionItem.Id} - {ExecutionItem.TaskTarget.Identifier} with {JsonConvert.SerializeObject(taskExecutionDirtyItem)}");
                }

                var key = $"Task_Execution_{taskExecutionDirtyItem.Id}";
            
                var cache = BlobCache.LocalMachine;
                // A KeyNotFoundException from the insert is ignored and the snapshot is still
                // returned; other exceptions reach the outer handler.
                try
                {
                    await cache.InsertObject(key: key, value: taskExecutionDirtyItem);
                }
                catch (KeyNotFoundException) { }
            
                return taskExecutionDirtyItem;
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"There was an error attempting to save task {ExecutionItem.Id} - {ExecutionItem.TaskTarget.Identifier}");
                return null;
            }
        }
        
        private async void SectionUpdated(object? sender, PropertyChangedEventArgs e)
        {
            await Save();
            PropertyChanged?.Invoke(sender, e);
        }

        public bool IsValid()
        {
            // Returns true as soon as any section can complete, and CanComplete also refreshes
            // that section's IsComplete and StatusColor. If the loop ends without returning, every
            // section has been refreshed, so the IsComplete check uses current values; an empty
            // Sections list yields true.
            if (!IsLoaded)
                return false;
            
            foreach (var section in Sections)
            {
                if (section.CanComplete())
                    return true;
            }

            if (Sections.Any(x => !x.IsComplete))
                return false;
            return true;
        }
    }
}
