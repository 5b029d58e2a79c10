using System.Globalization;
using System.Reactive.Linq;
using Akavache;
using BarcodeScanning;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Newtonsoft.Json;
using Pelrolia.Field.Common.Tasks.Actions.AssignTag;
using Pelrolia.Field.Common.Tasks.Actions.Check;
using Pelrolia.Field.Common.Tasks.Actions.End;
using Pelrolia.Field.Common.Tasks.Actions.Verify;
using Pelrolia.Field.Common.Tasks.ExecutionItem;
using Pelrolia.Field.Common.Tasks.ExecutionSection;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Field.Common.Tasks.Static;
using Pelrolia.Field.Core.Apis.Execution.Views;
using Pelrolia.Field.Core.Authentication;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Field.Core.Tasks.FieldTasks;
using Pelrolia.Field.Device;
using Pelrolia.Field.Tests.Support;
using Pelrolia.Inventory.Tasking.Engine.Execution.Actions.Verify;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Execution;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Xunit;
using Map = Microsoft.Maui.Controls.Maps.Map;
using static Pelrolia.Field.Tests.Support.CommonApp;

namespace Pelrolia.Field.Tests.Common;

/// <summary>Steps of a task the engine generated, as the app's task page shows them: a loaded TaskExecutionViewModel in its TaskExecutionView.</summary>
[Collection(PhoneCollection.Name)]
public class TaskStepTests
{
    static readonly Guid ModelAnchor = Guid.Parse("ac000000-0000-0000-0000-000000000001");

    const string SafetyCheck = @"{order:1,actionType:'Check',isRequired:true,actionDefinition:{question:'Is the site safe?',yesText:'Safe',noText:'Unsafe'},
        conditionalSteps:[{condition:{answer:false},step:{order:1,actionType:'Comment',isRequired:true,actionDefinition:{statement:'What is unsafe?'}}}],
        conditionalSections:[{condition:{answer:true},section:{name:'Work',steps:[{order:1,actionType:'Comment',isRequired:false,actionDefinition:{statement:'Work done'}}]}}]}";

    /// <summary>A required step left unanswered, ahead of the step a test answers.</summary>
    const string Describe = "{order:1,actionType:'Comment',isRequired:true,actionDefinition:{statement:'Describe the unit'}}";

    static string Section(params string[] steps) => $"{{name:'Visit',steps:[{string.Join(",", steps)}]}}";

    /// <summary>The engine's execution item for an inventory unit whose model is "Heater 400".</summary>
    static Task<TaskExecutionItem> Generate(CommonApp app, params string[] sections) => app.Mediator.Send(new GenerateExecutionItem.Request
    {
        Id = Guid.NewGuid(), TaskId = Guid.NewGuid(),
        TaskTemplate = JsonConvert.DeserializeObject<TaskTemplate>($"{{id:'{Guid.NewGuid()}',name:'Job',sections:[{string.Join(",", sections)}]}}"),
        Target = new TaskTargetDetails
        {
            Id = Guid.Parse("10000000-0000-0000-0000-000000000001"), Type = TaskTargetEnum.Inventory, Identifier = "NR-1001", Access = [],
            Anchors = [new AnchorDetailItem { AnchorId = ModelAnchor, Name = "model", Value = "Heater 400" }]
        }
    });

    /// <summary>As the task page opens a task in progress: the view model loaded, its view shown, each section expanded.</summary>
    static async Task<(TaskExecutionViewModel Task, TaskExecutionView View)> Open(CommonApp app, TaskExecutionItem item)
    {
        var task = new TaskExecutionViewModel(item, app.Mediator, app.Get<ILogger<TaskExecutionStepViewModel>>(), app.Get<IPopupService>()) { IsLoaded = true };
        var view = new TaskExecutionView { BindingContext = task };
        await app.ShowAsync(view);
        foreach (var section in Find<TaskSectionView>(view)) Press(Find<Button>(section)[0]);
        return (task, view);
    }

    static TaskExecutionStepView StepView(IVisualTreeElement root, TaskExecutionStepViewModel step) =>
        Find<TaskExecutionStepView>(root, v => v.BindingContext == step).Single();

    static T Item<T>(TaskExecutionStepViewModel step) => (T)step.Item;

    /// <summary>Runs the work as on a phone whose culture writes decimals with a comma.</summary>
    static async Task OnACommaDecimalPhone(Func<Task> work)
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        try
        {
            await work();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public Task Check_answer_shows_the_conditional_step_or_section_it_matches() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section(SafetyCheck)));
        var check = task.Sections[0].Steps[0];
        var stepView = StepView(view, check);
        var conditionalStep = StepView(view, check.ConditionalSteps[0].Step);
        var conditionalSection = Find<TaskSectionView>(view, v => v.BindingContext == check.ConditionalSections[0].Section).Single();
        Assert.False(Shown(conditionalStep) || Shown(conditionalSection));

        Press(Find<Button>(stepView, b => b.Text == "Unsafe").Single());
        Assert.False(Item<CheckActionViewModel>(check).Answer);
        Assert.True(Shown(conditionalStep));
        Assert.False(Shown(conditionalSection));

        Press(Find<Button>(stepView, b => b.Text == "Safe").Single());
        Assert.True(Item<CheckActionViewModel>(check).Answer);
        Assert.False(Shown(conditionalStep));
        Assert.True(Shown(conditionalSection));
    });

    [Fact]
    public Task Verify_text_is_verified_changed_unknown_or_not_applicable() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section(
            $"{{order:1,actionType:'Verify',isRequired:true,actionDefinition:{{anchorId:'{ModelAnchor}',name:'Model',dataType:'Text',allowUnknown:true,allowNotApplicable:true}}}}")));
        var step = task.Sections[0].Steps[0];
        var verify = Item<VerifyActionViewModel>(step);
        var entry = Find<Entry>(StepView(view, step), Shown).Single();
        var boxes = Find<CheckBox>(StepView(view, step), Shown); // Unknown, Not Applicable
        Assert.False(step.IsValid());

        entry.Text = "Heater 400";
        Assert.True(verify.IsVerified && step.IsValid());

        entry.Text = "Heater 200";
        Assert.False(verify.IsVerified);
        Assert.Equal("Heater 200", step.Save().ExecutionItem.ToObject<VerifyActionExecution>().UpdatedValue);

        boxes[0].IsChecked = true;
        Assert.True(verify.IsUnknown && step.IsValid());
        Assert.True(string.IsNullOrEmpty(entry.Text));

        boxes[1].IsChecked = true;
        var saved = step.Save().ExecutionItem.ToObject<VerifyActionExecution>();
        Assert.True(saved.NotApplicable && !saved.IsUnknown && saved.UpdatedValue == null);
        Assert.False(boxes[0].IsChecked);
        Assert.True(step.IsValid());
    });

    [Fact]
    public Task Verify_choice_is_picked_from_the_choices() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section(
            $"{{order:1,actionType:'Verify',isRequired:true,actionDefinition:{{anchorId:'{ModelAnchor}',name:'Model',dataType:'Choice',choices:['Heater 200','Heater 400','Boiler X']}}}}")));
        var step = task.Sections[0].Steps[0];
        var picker = Find<Picker>(StepView(view, step), Shown).Single();

        picker.SelectedIndex = 2;

        Assert.Equal("Boiler X", Item<VerifyActionViewModel>(step).UpdatedValue);
        Assert.False(Item<VerifyActionViewModel>(step).IsVerified);
        Assert.True(step.IsValid());
    });

    [Fact]
    public Task Comment_is_written_in_its_editor() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section("{order:1,actionType:'Comment',isRequired:true,actionDefinition:{statement:'What did you see?'}}")));
        var step = task.Sections[0].Steps[0];
        Assert.False(step.IsValid());

        Find<Editor>(StepView(view, step)).Single().Text = "A leaking valve";

        Assert.Equal("A leaking valve", step.Save().ExecutionItem["comment"]!.ToString());
        Assert.True(step.IsValid());
    });

    [Fact]
    public Task File_step_takes_the_file_the_user_picks() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section("{order:1,actionType:'File',isRequired:true,actionDefinition:{category:'Plans',description:'The site plan'}}")));
        var step = task.Sections[0].Steps[0];
        var stepView = StepView(view, step);
        PhoneDevice.PickedFile = Path.Combine(PhoneDevice.Folder, "plan.pdf");
        await System.IO.File.WriteAllTextAsync(PhoneDevice.PickedFile, "%PDF-1.4");

        Press(Find<Button>(stepView).Single());

        Assert.True(await Until(() => step.IsValid()));
        Assert.True(Shown(Find<Label>(stepView, l => l.Text == "plan.pdf").Single()));
        var saved = step.Save().ExecutionItem.ToObject<InitiatedFileActionExecution>();
        Assert.Equal((PhoneDevice.PickedFile, "application/pdf"), (saved.FilePath, saved.ContentType));
    });

    [Fact]
    public Task Geolocate_pins_the_device_position() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section(Describe, "{order:2,actionType:'Geolocate',isRequired:true,actionDefinition:{description:'Stand by the unit'}}")));
        var step = task.Sections[0].Steps[1];
        var map = Find<Map>(StepView(view, step)).Single();
        PhoneDevice.Position = new Location(52.3001, -113.9002);

        await OnACommaDecimalPhone(async () =>
        {
            Press(Find<Button>(StepView(view, step)).Single());
            Assert.True(await Until(() => Shown(map)));
        });
        Assert.True(step.IsValid());
        Assert.Equal("52.3001", step.Save().ExecutionItem["latitude"]!.ToString());
        Assert.Equal((52.3001, -113.9002), (map.Pins.Single().Location.Latitude, map.Pins.Single().Location.Longitude));
        Assert.Equal(52.3001, map.VisibleRegion!.Center.Latitude);
    });

    [Fact]
    public Task AssignTag_scans_a_tag_through_the_QR_popup() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section(Describe, "{order:2,actionType:'AssignTag',isRequired:true,actionDefinition:{description:'Scan the tag'}}")));
        var step = task.Sections[0].Steps[1];
        var tag = Guid.NewGuid();

        Press(Find<Button>(StepView(view, step)).Single());
        Assert.True(await Until(() => app.Navigation.ModalStack.LastOrDefault() is PopupPage));
        Assert.True(Find<CameraView>(app.Navigation.ModalStack.Last()).Single().Detect($"https://tag.pelrolia.example/tags/{tag}"));

        Assert.True(await Until(() => Shown(Find<Map>(StepView(view, step)).Single())));
        Assert.True(step.IsValid());
        Assert.Empty(app.Navigation.ModalStack);
        Assert.Equal(tag, Item<AssignTagViewModel>(step).TagId);
        Assert.Equal(PhoneDevice.Position.Latitude, Find<Map>(StepView(view, step)).Single().Pins.Single().Location.Latitude);
    });

    [Fact]
    public Task Completed_task_shows_its_located_steps_where_they_were_located_on_a_comma_decimal_phone() => RunAsync(async app =>
    {
        // As the server keeps a completed task: coordinates written with a dot, and a gap in the step list.
        var view = new StaticTaskExecutionView { ExecutionItem = JsonConvert.DeserializeObject<TaskExecutionItem>(@"{sections:[{name:'Visit',steps:[null,
            {order:1,actionType:'Geolocate',isTouched:true,executionItem:{latitude:'52.3001',longitude:'-113.9002'}},
            {order:2,actionType:'AssignTag',isTouched:true,executionItem:{tagId:'fa000000-0000-0000-0000-000000000001',latitude:'52.2815',longitude:'-113.805'}}]}]}") };
        await app.ShowAsync(view);

        await OnACommaDecimalPhone(() =>
        {
            Tap(Find<Grid>(view, g => g.GestureRecognizers.Any()).Single());
            return Task.CompletedTask;
        });

        Assert.Equal([(52.3001, -113.9002), (52.2815, -113.805)], Find<Map>(view, Shown).Select(m => (m.Pins.Single().Location.Latitude, m.Pins.Single().Location.Longitude)));
    });

    [Fact]
    public Task Inventory_entries_are_typed_or_picked_from_the_offered_choices() => RunAsync(async app =>
    {
        Assert.True(await app.Mediator.Send(new StartSession.Command()));
        var item = await app.Mediator.Send(new InitializeExecutionItem.Request(await Generate(app, Section(
            $"{{order:1,actionType:'Inventory',isRequired:true,actionDefinition:{{anchors:[{{id:'{ModelAnchor}',required:true,activated:true}},{{id:'ac000000-0000-0000-0000-000000000002',required:false,activated:true}}]}}}}"))));
        var (task, view) = await Open(app, item);
        var step = task.Sections[0].Steps[0];
        Assert.Equal(["Identifier", "Area", "Division", "Model", "Serial Number"], Find<Label>(StepView(view, step), Shown).Select(l => l.Text));
        Assert.False(step.IsValid());

        Find<Entry>(StepView(view, step), Shown)[0].Text = "NR-2001";                 // Identifier; Serial Number stays empty
        foreach (var (picker, choice) in Find<Picker>(StepView(view, step), Shown).Zip(["Lakeside", "North Division", "Boiler X"]))
            picker.SelectedItem = choice;

        Assert.True(step.IsValid());
        var saved = step.Save().ExecutionItem.ToObject<InitiatedInventoryActionExecution>();
        Assert.Equal(("NR-2001", "Lakeside", "North Division"), (saved.Identifier, saved.Area, saved.Division));
        Assert.Equal("Boiler X", saved.Anchors[0].Value);
    });

    [Fact]
    public Task End_reached_early_lets_the_task_complete() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app,
            Section("{order:1,actionType:'Check',isRequired:true,actionDefinition:{question:'Is the unit there?',yesText:'Yes',noText:'No'},conditionalSteps:[{condition:{answer:false},step:{order:1,actionType:'End'}}]}"),
            Section("{order:1,actionType:'Comment',isRequired:true,actionDefinition:{statement:'Describe the unit'}}")));
        var check = task.Sections[0].Steps[0];
        var end = Find<EndActionView>(StepView(view, check.ConditionalSteps[0].Step)).Single();

        Press(Find<Button>(StepView(view, check), b => b.Text == "No").Single());
        Assert.True(Shown(end));
        Assert.True(task.IsValid());

        Press(Find<Button>(StepView(view, check), b => b.Text == "Yes").Single());
        Assert.False(Shown(end));
        Assert.False(task.IsValid());
    });

    [Fact]
    public Task Exception_shows_when_its_condition_is_met() => RunAsync(async app =>
    {
        var (task, view) = await Open(app, await Generate(app, Section(
            "{order:1,actionType:'Verify',isRequired:false,actionDefinition:{name:'Meter reading',dataType:'Number'},exceptions:[{condition:{operator:'=',value:'0'},name:'Meter stopped',description:'The meter reads zero.'}]}")));
        var stepView = StepView(view, task.Sections[0].Steps[0]);
        var entry = Find<Entry>(stepView, Shown).Single();
        var exception = Find<Label>(stepView, l => l.Text == "Meter stopped").Single();
        Assert.False(Shown(exception));

        entry.Text = "0";
        Assert.True(Shown(exception));

        entry.Text = "1042";
        Assert.False(Shown(exception));
    });

    [Fact]
    public Task Task_completeness_follows_its_steps_and_it_saves_to_the_cache() => RunAsync(async app =>
    {
        var item = await Generate(app, Section(
            "{order:1,actionType:'Check',isRequired:true,actionDefinition:{question:'Is the door shut?'}}",
            "{order:2,actionType:'Comment',isRequired:false,actionDefinition:{statement:'Notes'}}"));
        var (task, view) = await Open(app, item);
        // As the app's task page does: each change of the task runs its completeness again.
        var canComplete = task.IsValid();
        task.PropertyChanged += (_, _) => canComplete = task.IsValid();
        Assert.False(canComplete);

        Press(Find<Button>(StepView(view, task.Sections[0].Steps[0]), b => b.Text == "YES").Single());

        Assert.True(await Until(() => canComplete));
        TaskExecutionDirtyItem saved = null;
        Assert.True(await Until(() =>
        {
            saved = BlobCache.LocalMachine.GetObject<TaskExecutionDirtyItem>($"Task_Execution_{item.Id}").Catch(Observable.Return<TaskExecutionDirtyItem>(null)).Wait();
            return saved?.Sections[0].Steps[0].ExecutionItem["answer"]?.ToObject<bool?>() == true;
        }));
        Assert.Equal((item.TaskId, item.TaskTemplateId), (saved.TaskId, saved.TaskTemplateId));
    });
}
