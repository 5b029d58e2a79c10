/*
 * Code-behind for a ContentView whose XAML markup is compiled at build time and loaded by its
 * constructor.
 */
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Behaviors;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

namespace Pelrolia.Field.Common.Area
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AreaFilterView : ContentView
    {
        public AreaFilterView()
        {
            // Creates the controls declared in the XAML; none exist before this call.
            InitializeComponent();
        }
    }
}
