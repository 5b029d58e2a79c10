/*
 * This page binds to the injected OfflineViewModel and reruns its InitializeAsync on every
 * appearance, including each return to it.
 */
using Pelrolia.Field.Base.ViewModels;

namespace Pelrolia.Field.Base.Views;

public partial class Offline
{
    private readonly OfflineViewModel viewModel;

    public Offline(OfflineViewModel viewModel)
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
