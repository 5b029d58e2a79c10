namespace Pelrolia.Field.Common.Tasks.ExecutionSection;

public partial class TaskSectionView : ContentView
{
    /// <summary>
    /// Sets no BindingContext; the inherited TaskSectionViewModel supplies the name, status colour
    /// and steps, and its ToggleExpandCommand shows or hides the description and the steps.
    /// </summary>
    public TaskSectionView()
    {
        InitializeComponent();
    }
}
