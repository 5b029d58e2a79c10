using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;

namespace Pelrolia.Field.Common.Division;

public partial class DivisionViewModel : ObservableObject
{
    private readonly DivisionView _division;

    public Guid Id { get; set; }
    
    [ObservableProperty]
    string name;
    
    [ObservableProperty]
    bool isSelected;

    public DivisionViewModel(DivisionView division)
    {
        _division = division;
        Id = division.Id;
        Name = division.Name;
        // The starting selection comes from the DivisionView, and toggling here writes back to it.
        IsSelected = division.IsSelected;
    }

    partial void OnIsSelectedChanged(bool value) => _division.IsSelected = value;
}
