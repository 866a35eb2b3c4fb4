using System.Windows;
using System.Windows.Controls;

namespace lanbevo
{
    /// <summary>
    /// Interaction logic for UnitStateProperties.xaml
    /// </summary>
    public partial class UnitStateProperties : Window
    {
        /// <summary>
        /// Dialog made only of its XAML layout.
        /// </summary>
        public UnitStateProperties()
        {
            InitializeComponent();
        }
    }
}
