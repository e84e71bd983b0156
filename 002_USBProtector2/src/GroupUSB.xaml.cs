/*
 * Code-behind for the GroupUSB user control; it only loads the control's XAML-defined content.
 */
using System.Windows.Controls;

namespace USB_Protector_2
{
    public partial class GroupUSB : UserControl
    {
        public GroupUSB()
        {
            InitializeComponent();
        }
    }
}
