/*
 * This page binds to the injected SettingsViewModel and calls its InitializeAsync on each
 * appearance, so returning to the page reruns it.
 */
using Pelrolia.Field.Base.ViewModels;

namespace Pelrolia.Field.Base.Views;

public partial class SettingsPage
{
    private readonly SettingsViewModel viewModel;

    public SettingsPage(SettingsViewModel viewModel)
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
