/*
 * This page binds to the injected PermissionsPageViewModel and awaits its InitializeAsync every
 * time the page appears, not only when it is first shown.
 */
using Pelrolia.Field.Base.ViewModels;

namespace Pelrolia.Field.Base.Views;

public partial class PermissionsPage
{
    private readonly PermissionsPageViewModel viewModel;

    public PermissionsPage(PermissionsPageViewModel viewModel)
    {
        this.viewModel = viewModel;

        this.BindingContext = this.viewModel;

        InitializeComponent();
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await this.viewModel.InitializeAsync();
    }
}
