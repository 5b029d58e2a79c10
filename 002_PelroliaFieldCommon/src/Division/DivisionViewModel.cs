using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;

namespace Pelrolia.Field.Common.Division;

public partial class DivisionViewModel : ObservableObject
{
    public Guid Id { get; set; }
    
    [ObservableProperty]
    string name;
    
    [ObservableProperty]
    bool isSelected;

    public DivisionViewModel(DivisionView division)
    {
        Id = division.Id;
        Name = division.Name;
        // The starting selection comes from the DivisionView, and toggling here never writes back
        // to it.
        IsSelected = division.IsSelected;
    }
}
