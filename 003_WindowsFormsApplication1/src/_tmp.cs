// TEMPORARY stand-ins so that the main window builds while the real classes and methods are written;
// each piece leaves this file when its real one lands. This file is deleted before the work is done.
using System; using System.Windows.Forms;
namespace WindowsFormsApplication1 {

public enum PlayStates { Play, Pause, Stop }

public class Music { public string FileName; public double Schedule; public PlayStates PlayState; public void MusicPlay(bool b){} public void Stop(){} public string GetFormatTime(){return "";} }

public class 滑步设置 : Form { public 滑步设置(视觉编辑主界面 o){} public ComboBox Count, Group, Style; public TextBox tongMIN; public CheckBox checkBox1, free, 渐变; public ListBox listBox1; public ListView lstRead, 临时; public byte[] 临时通道数组值, 虚拟分组, 选择通道; public TextBox 渐变时间; }

public class 重命名 : Form { public 重命名(视觉编辑主界面 o){} public bool queren; }

public class 自动生成素材 : Form { public 自动生成素材(视觉编辑主界面 o){} public bool queren; public CheckBox 动作,染色,调光,颜色,图案,跑马类; public byte[] zhenjia; }

public class 预设 : Form { public 预设(视觉编辑主界面 o){} public bool 保存; public TextBox 文件夹; public 配置移动控件 配置移动区; public byte[] 配置; public void 打开灯具配置(){} public CheckBox checkBox2; public ListView LightGroup; public int[,] 自动地址分组; }

public class 中心偏移 : Form { public 中心偏移(视觉编辑主界面 o){} }

public class 修改地址 : Form { public 修改地址(视觉编辑主界面 o){} public ComboBox 地址分组; public TextBox 地址; public bool 确认修改; }

public class 灯具配置2048 : Form { public 灯具配置2048(视觉编辑主界面 o){} public Label 灯具; public ComboBox 地址分组; public TextBox 地址, 间隔地址; public 配置移动控件 配置移动区; public byte[] 配置; public void 打开灯具配置(){} public CheckBox checkBox2; }

public class 墙板码导入 : Form { public 墙板码导入(视觉编辑主界面 o){} public byte[] 墙板码值, 串口码值; public TabControl tabControl1; }

public class 添加 : Form { public TextBox Tname; }

public class 子灯库 : Form { public 子灯库(视觉编辑主界面 o){} public TextBox 灯库名; }

public class 更新内容 : Form { public Label 版本号; }

public class 加密 : Form { public 加密(视觉编辑主界面 o){} }

public class 注册 : Form { public 注册(视觉编辑主界面 o){} public bool isValid; }

public partial class 视觉编辑主界面 {




 void 打开灯具配置(){}

 void 打开5_0灯具配置(){}

 void 更新灯具位置(){}

 void 重绘(){}

 void 冲突分析(){}

 void 添加一个灯具(int a,int b){}

 void 禁止添加(bool b){}

 void light1_CheckedChanged(object s, EventArgs e){}







}

}
