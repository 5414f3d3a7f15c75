/*
 * Code-behind of a Catel data window that receives its view model through the constructor and
 * loads its XAML. The parameterless constructor passes null to the base.
 */
using Catel.MVVM;
using Catel.Windows;
using BraleLin.ViewModels;

namespace BraleLin.Views
{
    internal partial class SpecialButtonsConfigView : DataWindow
    {
        public SpecialButtonsConfigView()
            : this(null)
        { }

        public SpecialButtonsConfigView(SpecialButtonsConfigViewModel viewModel)
            : base(viewModel)
        {
            this.InitializeComponent();
        }
    }
}
