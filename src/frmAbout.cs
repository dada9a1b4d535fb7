/*
 * Shows the about dialog and fills the version label with the assembly version's first two parts,
 * such as 1.0.
 */
using System.Windows.Forms;

namespace ZalriRio
{
    public partial class frmAbout : Form
    {
        public frmAbout()
        {
            InitializeComponent();
            lblVersion.Text = "Versión " + typeof(frmAbout).Assembly.GetName().Version.ToString(2);
        }
    }
}
