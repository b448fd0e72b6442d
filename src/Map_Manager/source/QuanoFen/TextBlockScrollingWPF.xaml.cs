using System.Windows.Controls;

namespace QuanoFen
{
    /// <summary>
    /// Interaction logic for TextBlockScrollingWPF.xaml
    /// </summary>
    public partial class TextBlockScrollingWPF : UserControl
    {
        public TextBlockScrollingWPF()
        {
            InitializeComponent();
        }
    }
}
