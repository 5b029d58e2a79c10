namespace Pelrolia.Field.Common;

/// <summary>
/// The colours and styles this library's views and the app's pages look up by key; the app merges it into its resources.
/// </summary>
public partial class FieldStyles : ResourceDictionary
{
    public FieldStyles()
    {
        InitializeComponent();
    }
}
