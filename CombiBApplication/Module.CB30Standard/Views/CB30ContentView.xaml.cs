/*
 * Code-behind for the host view that the module puts in the main region; it only loads its markup.
 */
using System.Windows.Controls;
using Module.CB30Standard.ViewModels;

namespace Module.CB30Standard.Views
{
    /// <summary>
    /// Interaction logic for CB30ContentView.xaml
    /// </summary>
    public partial class CB30ContentView : UserControl
    {
        
        public CB30ContentView()
        {
            InitializeComponent();
        }     
    }
}
