/*
 * Main window: its constructor builds the two device-list tabs through InitializeComponent.
 */
using System.Windows.Forms;
using VeltaDex.GUIControls;

namespace Test
{
    public partial class Form1 : Form
    {
        public Form1()
        {
            InitializeComponent();
        }
    }
}
