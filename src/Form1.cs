using System.Windows.Forms;

namespace MELNORA
{
    public partial class Form1 : Form
    {
    }
}
