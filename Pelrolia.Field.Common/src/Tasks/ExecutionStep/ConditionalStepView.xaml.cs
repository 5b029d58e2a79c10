/*
 * Code-behind that loads the XAML layout used to show a conditional step.
 */
namespace Pelrolia.Field.Common.Tasks.ExecutionStep;

public partial class ConditionalStepView : ContentView
{
    public ConditionalStepView()
    {
        InitializeComponent();
    }
}
