/*
 * Lists divisions for filtering and selection by wrapping each DivisionView in a DivisionViewModel
 * whose toggles write back into the shared Divisions list. Search rebuilds Items from that list,
 * either in full or filtered by name, so selections made before a search are kept.
 * UpdatePermissions reads the selections from Divisions and sends their ids through the mediator
 * as a SetDivisions command.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Pelrolia.Field.Core.Apis.Divisions.ViewModels;
using System.Collections.ObjectModel;
using Pelrolia.Field.Core.Divisions;
using MediatR;

namespace Pelrolia.Field.Common.Division;

public partial class DivisionFilterViewModel : ObservableObject
{
    private readonly IMediator _mediator;
    List<DivisionView> Divisions { get; set; }

    
    public DivisionFilterViewModel(IMediator mediator, List<DivisionView> divisions)
    {
        _mediator = mediator;
        Divisions = divisions;

        var items = Divisions.Select(x => new DivisionViewModel(x)).ToList();
        Items = new ObservableCollection<DivisionViewModel>(items);
    }

    [ObservableProperty]
    ObservableCollection<DivisionViewModel> items;

    [ObservableProperty]
    string searchTerm;

    [RelayCommand]
    public async Task UpdatePermissions()
    {
        // Every selected division is sent, also those hidden by an active search.
        var ids = Divisions.Where(x => x.IsSelected).Select(x => x.Id).ToList();
        await _mediator.Send(new SetDivisions.Command(ids));
    }

    [RelayCommand]
    public async Task Search(string? searchTerm = null)
    {
        // A null or empty term restores the full list.
        if (string.IsNullOrEmpty(searchTerm))
        {
            // Each call builds new view models from Divisions, whose IsSelected holds the user's
            // choices.
            var items = Divisions.Select(x => new DivisionViewModel(x)).ToList();
            Items = new ObservableCollection<DivisionViewModel>(items);
        }
        else
        {
            // Both sides are lowercased, so the term "north" matches a division named "Northwest".
            var divisions = Divisions.Where(x => x.Name.ToLower().Contains(searchTerm.ToLower())).ToList();
            Items = new ObservableCollection<DivisionViewModel>(divisions.Select(x => new DivisionViewModel(x)).ToList());
        }
    }
}
