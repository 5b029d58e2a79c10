/*
 * Builds the view by loading its XAML-declared content through the generated InitializeComponent.
 */
using Pelrolia.Field.Common.Tasks.Actions.File;

namespace Pelrolia.Field.Common.Tasks.Actions.File;

public partial class FileActionView
{
    public FileActionView()
    {
        InitializeComponent();
    }
}
