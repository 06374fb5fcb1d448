// TEMPORARY stand-ins so that the main window builds while the real classes and methods are written;
// each piece leaves this file when its real one lands. This file is deleted before the work is done.
using System; using System.Windows.Forms;
namespace WindowsFormsApplication1 {
















public partial class 视觉编辑主界面 {

 void ListSecondStep_SelectedIndexChanged(object s, EventArgs e){}

 void ListSecondStep_点步数(){}

 void 保存块到工程(){}









 void 调光value_chage(int i){}

 void 效果素材块_MouseDown(object s, MouseEventArgs e){}

 void 准备模板素材(string f, 预设 p){}

 void 导入模板效果(byte[] a, ref byte[] b, ref int c, ref int d, ref int e, int i){}

 void GetOpenInfo(){}

 string GenerateRegistrationCode(string m, string k){return null;}

}

}
