/*
 * Code-behind of a Catel data window with two buttons; it only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Catel.Windows;
using BraleLin.ViewModels;

namespace BraleLin.Views
{
    internal partial class OptionsView : DataWindow
    {
        public OptionsView()
        {
            this.InitializeComponent();


        }
    }
}
