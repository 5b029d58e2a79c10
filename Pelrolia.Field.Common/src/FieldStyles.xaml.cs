namespace Pelrolia.Field.Common;

/// <summary>
/// The colours and styles 002's views and 001's pages look up by key; the app merges it into its resources.
/// </summary>
public partial class FieldStyles : ResourceDictionary
{
    public FieldStyles()
    {
        InitializeComponent();
    }
}
