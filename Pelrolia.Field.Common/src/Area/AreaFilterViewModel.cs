/*
 * Keeps the full area list and shows a filtered copy as Items, which each search rebuilds by
 * matching names without regard to case. Saving sends the ids of the selected areas through the
 * mediator as a SetAreas command.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Pelrolia.Field.Core.Apis.Areas.ViewModels;
using Pelrolia.Field.Core.Areas;
using MediatR;

namespace Pelrolia.Field.Common.Area;

public partial class AreaFilterViewModel : ObservableObject
{
    private readonly IMediator _mediator;

    [ObservableProperty]
    private ObservableCollection<AreaView> items;

    /// <summary>
    /// Full list from the constructor; searching filters it but never changes it.
    /// </summary>
    private List<AreaView> Areas { get; set; }

    [ObservableProperty]
    private string searchTerm;

    public AreaFilterViewModel(IMediator mediator, List<AreaView> areas)
    {
        _mediator = mediator;
        Areas = areas;
        Items = new ObservableCollection<AreaView>(areas);
    }

    [RelayCommand]
    public async Task UpdatePermissions()
    {
        // Reads the full list, not Items, so the current search filter does not limit which
        // selected ids are sent.
        var ids = Areas.Where(x => x.IsSelected).Select(x => x.Id).ToList();

        await _mediator.Send(new SetAreas.Command(ids));
    }

    [RelayCommand]
    public async Task Search(string searchTerm = null)
    {
        if (string.IsNullOrEmpty(searchTerm))
        {
            Items = new ObservableCollection<AreaView>(Areas);

            return;
        }

        // Both sides are lowered, so the term "no" matches the name "North".
        var items = Areas.Where(x => x.Name.ToLower().Contains(searchTerm.ToLower())).ToList();
        Items = new ObservableCollection<AreaView>(items);
    }
}
