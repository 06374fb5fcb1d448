using System;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        public 视觉编辑主界面()
        {
            InitializeComponent();
        }
    }
}
