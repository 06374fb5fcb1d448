using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    /// <summary>
    /// 动作层背景: the action timeline's panel; the clips (Labels) live on it.
    /// </summary>
    public class 动作背景控件 : Panel
    {
        public 动作背景控件()
        {
            AllowDrop = true;
        }
    }

    /// <summary>
    /// 配置移动区: the fixture-layout panel, a grid of DW × DH pixel cells holding the fixture CheckBoxes.
    /// </summary>
    public class 配置移动控件 : Panel
    {
        public int DW = 60;
        public int DH = 30;
    }
}
