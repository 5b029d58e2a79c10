/*
 * Backs a task step that asks the user to attach a file. The constructor copies the step's flags
 * and rebuilds category, description and file from the step's JSON execution item. It then runs
 * IsValid so the display flags match the loaded file. Picking a file through PickFileCommand
 * replaces File and its icon. IsValid recomputes the flags from File and IsRequired. Save packs
 * the flags, plus a record holding the file's path, content type and name, into a new step.
 */
using System.Windows.Input;
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using System.Reactive.Linq;

namespace Pelrolia.Field.Common.Tasks.Actions.File;

public partial class FileActionViewModel : ObservableObject, IExecutionAction
{
    /// <summary>
    /// Typed with the step view model, so the log category is that type rather than this one.
    /// </summary>
    private readonly ILogger<TaskExecutionStepViewModel> _logger;

    public FileActionViewModel(TaskExecutionStep step, ILogger<TaskExecutionStepViewModel> logger)
    {
        _logger = logger;
        PickFileCommand = new AsyncRelayCommand(PickFile);
        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        IsTouched = step.IsTouched;
        Load(step);
        // This is called only to set the display flags; its result is discarded.
        IsValid();
    }

    [ObservableProperty]
    private string category;
    [ObservableProperty]
    private string description;
    [ObservableProperty]
    private FileResult file;
    [ObservableProperty]
    private bool hasFile;
    [ObservableProperty]
    private bool fileMissing;
    [ObservableProperty]
    private string icon;
    [ObservableProperty]
    private bool showNotRequired;
    [ObservableProperty]
    private bool showRequired;
    [ObservableProperty]
    private bool showCompleted;

    public ICommand PickFileCommand { get; }
    public ActionTypeEnum Action { get; set; }
    public bool IsRequired { get; set; }
    public int Order { get; set; }
    public bool IsTouched { get; set; }
    
    /// <summary>
    /// Sets HasFile and FileMissing from File and chooses the badge to show. It returns true when
    /// the step is optional or has a file. For example, a required step with no file sets
    /// ShowRequired true and returns false.
    /// </summary>
    public bool IsValid()
    {
        HasFile = File is not null;
        FileMissing = !HasFile;
        if (HasFile)
        {
            ShowCompleted = true;
            ShowNotRequired = false;
            ShowRequired = false;
        }
        else
        {
            ShowRequired = IsRequired;
            ShowNotRequired = !IsRequired;
        }

        return !IsRequired || HasFile;
    }

    public bool CheckCondition(JObject condition)
    {
        return false;
    }

    private async Task PickFile()
    {
        var cache = BlobCache.LocalMachine;
        // Stores a request-photo flag in the local Akavache cache while the picker is open. The
        // finally block removes it whether the pick succeeds, is cancelled or throws.
        await cache.InsertObject<bool>("request-photo", true).GetAwaiter();
        try
        {
            var result = await FilePicker.PickAsync(new PickOptions());
            // A cancelled pick returns null, which leaves the current file and icon unchanged.
            if (result?.FullPath is not null)
            {
                File = new(result.FullPath);
                SetIcon();
            }
        }
        catch (Exception e)
        {
            // The exception is logged and not rethrown, so the command's task does not fault from
            // a failed pick.
            _logger.LogError(e, $"STEP ACTION Picking File for Step {Category} Failed");
        }
        finally
        {
            await cache.Invalidate("request-photo").GetAwaiter();
        }
    }

    /// <summary>
    /// Picks one of five glyph codes by file name ending, ignoring case. For example, "report.PDF"
    /// gets the pdf glyph, while ".png" or ".jpeg" fall through to the last one.
    /// </summary>
    private void SetIcon()
    {
        if (File is null)
            return;
        
        if(File.FileName.EndsWith("jpg", StringComparison.OrdinalIgnoreCase))
            Icon = "\uf03e";
        else if(File.FileName.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            Icon = "\uf1c1";
        else if (File.FileName.EndsWith("doc", StringComparison.OrdinalIgnoreCase) 
                 || File.FileName.EndsWith("docx", StringComparison.OrdinalIgnoreCase))
            Icon = "\uf1c2";
        else if (File.FileName.EndsWith("xls", StringComparison.OrdinalIgnoreCase)
                 || File.FileName.EndsWith("xlsx", StringComparison.OrdinalIgnoreCase))
            Icon = "\uf1c3";
        else
            Icon = "\uf15b";

    }

    /// <summary>
    /// A step with no execution item keeps its default category, description and file. A missing or
    /// empty path sets File to null.
    /// </summary>
    private void Load(TaskExecutionStep item)
    {
        if (item.ExecutionItem is null)
            return;

        var load = item.ExecutionItem.ToObject<InitiatedFileActionExecution>();
        Category = load?.Category;
        Description = load?.Description;
        File = !String.IsNullOrEmpty(load?.FilePath) ? new(load.FilePath) : null;
        SetIcon();
    }

    public TaskExecutionStep Save()
    {
        var item = new TaskExecutionStep
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched,
        };

        var execution = new InitiatedFileActionExecution
        {
            Category = Category,
            Description = Description,
            FilePath = File?.FullPath,
            ContentType = File?.ContentType,
            FileName = File?.FileName
        };
        
        // The record is stored as a JObject, the same shape Load reads back with ToObject.
        item.ExecutionItem = JObject.FromObject(execution);

        return item;
    }

    
}
