/*
 * A XAML content view that loads its markup when built, plus an empty view model deriving from
 * ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Pelrolia.Field.Common.Tasks
{
    public partial class TaskProgressView : ContentView
    {
        public TaskProgressView()
        {
            InitializeComponent();
        }
    }

    public partial class TaskProgressViewModel : ObservableObject
    {
    }
}
