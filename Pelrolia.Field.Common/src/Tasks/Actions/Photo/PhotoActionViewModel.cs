/*
 * Backs a photo step of a task execution. It is built from a saved TaskExecutionStep, lets the
 * user take or pick a photo, shrinks that file on disk, and rebuilds a step through Save. Loading
 * and saving both go through an InitiatedPhotoActionExecution stored as a JObject on the step.
 * While the camera or picker is open, a "request-photo" flag is held in the local Akavache cache.
 * IsValid turns Photo and IsRequired into the display flags and the validity result.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Common.Tasks.ExecutionStep;
using Pelrolia.Field.Core.Execution.Actions;
using Pelrolia.Inventory.Tasking.Engine.Execution.Views;
using Pelrolia.Inventory.Tasking.Engine.Templates.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Newtonsoft.Json.Linq;
using SkiaSharp;

namespace Pelrolia.Field.Common.Tasks.Actions.Photo;

public partial class PhotoActionViewModel : ObservableObject, IExecutionAction
{
    private readonly ILogger<TaskExecutionStepViewModel> _logger;

    public PhotoActionViewModel(
        TaskExecutionStep step,
        ILogger<TaskExecutionStepViewModel> logger)
    {
        _logger = logger;
        TakePhotoCommand = new AsyncRelayCommand(TakePhoto);
        PickPhotoCommand = new AsyncRelayCommand(PickPhoto);

        Action = step.ActionType;
        IsRequired = step.IsRequired;
        Order = step.Order;
        IsTouched = step.IsTouched;
        // Load runs before IsValid, so the first flag values reflect any photo restored from the
        // step.
        Load(step);
        IsValid();
    }

    public ICommand TakePhotoCommand { get; }
    public ICommand PickPhotoCommand { get; }
    [ObservableProperty] private string category;
    [ObservableProperty] private string description;
    [ObservableProperty] private FileResult photo;
    [ObservableProperty] private bool hasPhoto ;
    [ObservableProperty] private bool photoMissing ;
    [ObservableProperty] private bool showNotRequired;
    [ObservableProperty] private bool showRequired;
    [ObservableProperty] private bool showCompleted ;

    private async Task TakePhoto()
    {
        var cache = BlobCache.LocalMachine;

        try
        {
            // The flag stays set only while the picker is open, because the finally block removes
            // it whether capture succeeds, is cancelled or throws.
            await cache.InsertObject("request-photo", true);

            var result = await MediaPicker.CapturePhotoAsync();

            if (result?.FullPath is not null)
            {
                // The file is shrunk in place before Photo points at it. If shrinking fails,
                // ExtractPhoto only logs the error, and Photo still refers to the uncompressed
                // file.
                await ExtractPhoto(result);
                Photo = new FileResult(result.FullPath);
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Taking Photo for Step Failed");
        }
        finally
        {
            await cache.Invalidate("request-photo");
        }
    }
    private async Task PickPhoto()
    {
        var cache = BlobCache.LocalMachine;

        try
        {
            await cache.InsertObject("request-photo", true);

            var result = await MediaPicker.PickPhotoAsync();

            // A cancelled pick gives a null result, so Photo keeps its earlier value.
            if (result?.FullPath is not null)
            {
               await ExtractPhoto(result);
                Photo = new FileResult(result.FullPath);
            }
        }
        catch(Exception e)
        {
            _logger.LogError(e, "Picking Photo Has Failed");
        }
        finally
        {
            await cache.Invalidate("request-photo");
        }
    }

    private async Task ExtractPhoto(FileResult photo)
    {
        //compress
        try
        {
            using var memoryStream = new MemoryStream();
            await using (var photoStream = await photo.OpenReadAsync())
                await photoStream.CopyToAsync(memoryStream);
            var data = memoryStream.ToArray();
            // The target is 2 MiB (2 × 1024 × 1024 bytes).
            var compressed = CompressImage(data, 2097152);
            await System.IO.File.WriteAllBytesAsync(photo.FullPath, compressed);
        }
        catch(Exception e)
        {
            _logger.LogError(e, $"Compressing Photo Failed for {photo.FileName} at {photo.FullPath}");
        }
    }

    /// <summary>
    /// Every pass resizes the original bitmap to half its width and height; the halving does not
    /// compound. For example, a 4000×3000 image is always encoded at 2000×1500. Only the JPEG
    /// quality drops, taking the values 100, 90 and so on down to 10, which gives ten attempts. The
    /// first result within the target is returned. If none fits, the method throws, and
    /// ExtractPhoto catches that and leaves the file as it was.
    /// </summary>
    private byte[] CompressImage(byte[] input, int targetSizeInBytes)
    {
        using var inputStream = new MemoryStream(input);
        using var bitmap = SKBitmap.Decode(inputStream);
        var quality = 100;

        do
        {
            using var outputStream = new MemoryStream();
            using var resizedBitmap = bitmap.Resize(new SKImageInfo(bitmap.Width / 2, bitmap.Height / 2), SKFilterQuality.Medium);

            using var image = SKImage.FromBitmap(resizedBitmap);
            var data = image.Encode(SKEncodedImageFormat.Jpeg, quality).ToArray();

            if (data.Length <= targetSizeInBytes)
            {
                return data;
            }
        } while ((quality -= 10) >= 10);

        throw new InvalidOperationException("Could not compress image to desired size");
    }

    private void Load(TaskExecutionStep item)
    {
        // If there is no saved execution, Category, Description and Photo keep their defaults, so
        // Photo stays null.
        if (item.ExecutionItem is null) return;

        var execution = item.ExecutionItem.ToObject<InitiatedPhotoActionExecution>();
        Category = execution?.Category;
        Description = execution?.Description;
        // A null or empty saved path leaves Photo null, which IsValid treats as no photo.
        Photo = !string.IsNullOrEmpty(execution?.FilePath) ? new FileResult(execution.FilePath) : null;
    }

    /// <summary>
    /// Returns a new step instead of changing the loaded one. ContentType and FileName are taken
    /// from the current Photo, so all three are null when there is no photo.
    /// </summary>
    public TaskExecutionStep Save()
    {
        var item = new TaskExecutionStep()
        {
            ActionType = Action,
            IsRequired = IsRequired,
            Order = Order,
            IsTouched = IsTouched,
        };

        var execution = new InitiatedPhotoActionExecution
        {
            Category = Category,
            Description = Description,
            FilePath = Photo?.FullPath,
            ContentType = Photo?.ContentType,
            FileName = Photo?.FileName
        };

        item.ExecutionItem = JObject.FromObject(execution);

        return item;
    }

    public bool IsValid()
    {
        HasPhoto = Photo != null;
        PhotoMissing = !HasPhoto;

        if (HasPhoto)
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

        // A step passes when it is optional or when it has a photo.
        return !IsRequired || HasPhoto;
    }

    /// <summary>
    /// This action never satisfies a condition, whatever the input.
    /// </summary>
    public bool CheckCondition(JObject condition) => false;

    public ActionTypeEnum Action { get; set; }
    public bool IsRequired { get; set; }
    public int Order { get; set; }
    public bool IsTouched { get; set; }
}
