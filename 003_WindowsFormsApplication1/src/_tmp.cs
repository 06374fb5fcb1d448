// TEMPORARY stand-ins so that the main window builds while the real classes and methods are written;
// each piece leaves this file when its real one lands. This file is deleted before the work is done.
using System; using System.Windows.Forms;
namespace WindowsFormsApplication1 {
















public partial class 视觉编辑主界面 {


















}

}
