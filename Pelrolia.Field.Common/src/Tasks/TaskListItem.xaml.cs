/*
 * Code-behind for a XAML content view; its constructor only loads the markup.
 */
using System.Collections.Concurrent;

namespace Pelrolia.Field.Common.Tasks
{
    public partial class TaskListItem : ContentView
    {
        public TaskListItem()
        {
            InitializeComponent();
        }
    }
}
