using Pelrolia.Field.Base.ViewModels;
using Pelrolia.Field.Common.Controls.Drawer;

namespace Pelrolia.Field.Base.Views;

public partial class MapPage
{
    private readonly MapPageViewModel viewModel;

    public MapPage(MapPageViewModel viewModel, DrawerService drawerService)
    {
        this.viewModel = viewModel;

        // Set before InitializeComponent so bindings resolve against the view model from the
        // start.
        this.BindingContext = this.viewModel;

        InitializeComponent();

        // The drawer the view model opens, peeks and closes is this page's.
        drawerService.Initialize(Drawer);
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // Loaded when first shown and when shown after Permissions' Set; while shown, the view model is reloaded
        // by whoever changes its data (cache refresh, sync).
        if (!this.viewModel.IsInitialized)
        {
            await this.viewModel.InitializeAsync();
        }
    }
}
