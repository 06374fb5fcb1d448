/*
 * Draws and edits a scrolling strip of faders, one 40-pixel column for each entry of the 2048-byte
 * DMX array, with a per-column icon, label, marker and overlay flag held in parallel arrays. A
 * mouse press is sorted into a horizontal band by Y (marker, value box, overlay, step up, step
 * down, fader) and into a column by X / 40. In the fader band, pPointToValue turns the press
 * height into a value, and mouse moves keep dragging until the press ends. The 地址 text box is
 * moved onto a column so a value can be typed; its TextChanged, KeyDown and wheel handlers all end
 * in 修改保存, which writes DMX[通道编号]. Each change the mouse or box makes to DMX is then copied by
 * 分组同步 to same-type channels of the flagged groups in 灯具组, and OnPaint redraws only the columns
 * between lef and lef + frwidth.
 */
namespace WindowsFormsApplication1
{
    using System;
    using DemoControls;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Drawing.Drawing2D;

    [DefaultEvent("LValueChanged")]
    public partial class LTrackBar : UserControl
    {
        #region 定义事件元数据
        public delegate void LValueChangedEventHandler(object sender, LEventArgs e);
        #endregion

        /// <summary>
        /// Holds the channel icons; the constructor builds 通道名 from this list's keys.
        /// </summary>
        public ImageList imageList1;
        /// <summary>
        /// The value box is hidden by parking it at Top 1515 and shown at Top 15; 重绘 and
        /// OnMouseDown test Top == 15 to know whether it is open.
        /// </summary>
        public TextBox 地址;

        /// <summary>
        /// Labels for channel types numbered above the built-in names; OnPaint reads entry 通道图[i] -
        /// k - 1, where k = 通道名.Length - 1.
        /// </summary>
        public string[] 自定义 = new string[50];

        /// <summary>
        /// Column most recently changed by a press in the fader or step bands, or by a text change
        /// in the box; dragging does not update it.
        /// </summary>
        public int derx =0;
       
        /// <summary>
        /// This literal list is replaced in the constructor by the image list keys.
        /// </summary>
        public string[] 通道名 = new string[] { "红", "绿", "蓝", "白", "颜色板1", "颜色板2", "图案板1", "图案板2", "彩色图案", "图案旋转1", "图案旋转2", "中心旋转", "X轴", "Y轴", "X轴微调", "Y轴微调",
            "棱镜", "棱镜旋转", "频闪", "光圈", "聚焦", "色温", "调光", "速度", "烟雾", "混色", "X轴波浪", "Y轴波浪", "X轴旋转", "Y轴旋转", "复位", "光栅",
            "缩放", "自动", "红激光", "绿激光", "蓝激光", "左右移动", "上下移动", "Z轴旋转", "呼吸","呼吸速度","描绘","点状分段","调光2","调光3","速度2","频闪2",
            "背景色红","背景色绿","背景色蓝","背景色白","播放控制","动画","动画参数","画中画","滤镜","滤镜参数","文件库1","文件库2","文件库3","效果1","效果2","效果3","音频切换","主副切换"};

        Color _BarColor = Color.FromArgb(128, 255, 128);
        Color _SliderColor = Color.FromArgb(0, 192, 0);
        bool _IsRound = true;
        int _Minimum = 0;
        int _Maximum = 255;
        int _Value = 0;
        /// <summary>
        /// Vertical_BT is the only orientation whose slider branch draws the column number, the
        /// value box and the knob image; the other three draw a plain line.
        /// </summary>
        Orientation _Orientation = Orientation.Vertical_BT;
        int _BarSize = 20;
        /// <summary>
        /// OnMouseMove acts only while this is Down; a mouse up or leaving the control ends a drag.
        /// </summary>
        MouseStatus mouseStatus = MouseStatus.Leave;
        /// <summary>
        /// Set from the press position, but pValueToPoint overwrites its Y for every painted
        /// column, so it does not keep the press height after a repaint.
        /// </summary>
        PointF mousePoint = Point.Empty;

        /// <summary>
        /// Each row i holds a flag in [i,0] (1 = copy values between flagged groups), the first
        /// channel in [i,1] and a channel count in [i,2]; 分组同步 never reads row 0.
        /// </summary>
        public int[,] 灯具组 = new int[200, 3];
        /// <summary>
        /// One value per column; a column's index is its pixel X divided by 40.
        /// </summary>
        public byte[] DMX = new byte[2048];
        /// <summary>
        /// Per-column type number: 0 shows no icon, 1..k shows resource "_n" with name 通道名[n-1],
        /// and above k shows a custom label. 分组同步 also copies values only between channels with the
        /// same nonzero number here.
        /// </summary>
        public byte[] 通道图 = new byte[2048];
        /// <summary>
        /// Number drawn under a built-in icon.
        /// </summary>
        public byte[] 通道标号 = new byte[2048];
        /// <summary>
        /// Toggled between 0 and 255 by the band Y 60–100; drawn as an ellipse when 主副切换 is 2 or 3.
        /// </summary>
        public byte[] 叠加 = new byte[2048];
        /// <summary>
        /// Toggled between 0 and 255 by the band Y 0–10 and drawn as a pink box at the top of the
        /// column.
        /// </summary>
        public byte[] 点红 = new byte[2048];
        /// <summary>
        /// True only when the current press began in the fader band; OnMouseMove drags only then.
        /// </summary>
        bool 拖动 = false;
        /// <summary>
        /// True just after a press in band Y 20–40 opens the box; each press and each 修改保存 clear
        /// it, and 重绘 commits and hides an open box only while it is false.
        /// </summary>
        bool 修改 = false;
        public int 校验 = 0;
        /// <summary>
        /// Once the confirmation dialog is accepted this stays true; nothing in this class sets it
        /// back to false.
        /// </summary>
        public bool 确认点红 = false;
        public bool 确认保存 = true;
        /// <summary>
        /// Left pixel edge of the range OnPaint draws.
        /// </summary>
        public int lef = 0;
        /// <summary>
        /// Column that the box shows and that 修改保存 writes.
        /// </summary>
        public int 通道编号 = 0;
        /// <summary>
        /// With 3, overlay ellipses are drawn only where 叠加 is set; with 2, they are drawn for
        /// every column, grey where 叠加 is 0.
        /// </summary>
        public int 主副切换 = 1;
        /// <summary>
        /// Pixel width of the range OnPaint draws, counted from lef.
        /// </summary>
        public int frwidth;
        /// <summary>
        /// Vertical offset shared by the value-to-position mapping and the slider drawing, so all
        /// of these must change together.
        /// </summary>
        int fMarginTop = 80;

        public LTrackBar()
        {
            // Double buffering, WS_EX_COMPOSITED in CreateParams and the skipped erase message in
            // WndProc together keep the wide strip from flickering as it repaints.
            this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            this.CreateControl();

            InitializeComponent();
            // The array gets one name fewer than there are images, so the last key is left out.
            // The names follow key order and replace the literal list.
            通道名 = new string[imageList1.Images.Count - 1];
            for (int i = 0; i < 通道名.Length; i++)
            {
                通道名[i] = imageList1.Images.Keys[i];
            }
            // The wheel anywhere over the control steps the value in the box, not only when the
            // box has focus.
            this.MouseWheel += 地址_MouseWheel;
        }



        // 由设计器管理的控件声明
        private System.ComponentModel.IContainer components;



        /// <summary>
        /// Builds the image list and the value box. The box starts parked at Top 1515 with the text
        /// "0".
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WindowsFormsApplication1.LTrackBar));
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.地址 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "红");
            this.imageList1.Images.SetKeyName(1, "绿");
            this.imageList1.Images.SetKeyName(2, "蓝");
            this.imageList1.Images.SetKeyName(3, "白");
            this.imageList1.Images.SetKeyName(4, "颜色板1");
            this.imageList1.Images.SetKeyName(5, "颜色板2");
            this.imageList1.Images.SetKeyName(6, "图案板1");
            this.imageList1.Images.SetKeyName(7, "图案板2");
            this.imageList1.Images.SetKeyName(8, "彩色图案");
            this.imageList1.Images.SetKeyName(9, "图案旋转");
            this.imageList1.Images.SetKeyName(10, "图案旋转2");
            this.imageList1.Images.SetKeyName(11, "中心旋转");
            this.imageList1.Images.SetKeyName(12, "X轴");
            this.imageList1.Images.SetKeyName(13, "Y轴");
            this.imageList1.Images.SetKeyName(14, "X轴微调");
            this.imageList1.Images.SetKeyName(15, "Y轴微调");
            this.imageList1.Images.SetKeyName(16, "棱镜");
            this.imageList1.Images.SetKeyName(17, "棱镜旋转");
            this.imageList1.Images.SetKeyName(18, "频闪");
            this.imageList1.Images.SetKeyName(19, "光圈");
            this.imageList1.Images.SetKeyName(20, "聚焦");
            this.imageList1.Images.SetKeyName(21, "色温");
            this.imageList1.Images.SetKeyName(22, "调光");
            this.imageList1.Images.SetKeyName(23, "速度");
            this.imageList1.Images.SetKeyName(24, "烟雾");
            this.imageList1.Images.SetKeyName(25, "混色");
            this.imageList1.Images.SetKeyName(26, "X轴波浪");
            this.imageList1.Images.SetKeyName(27, "Y轴波浪");
            this.imageList1.Images.SetKeyName(28, "X轴旋转");
            this.imageList1.Images.SetKeyName(29, "Y轴旋转");
            this.imageList1.Images.SetKeyName(30, "复位");
            this.imageList1.Images.SetKeyName(31, "光栅");
            this.imageList1.Images.SetKeyName(32, "缩放");
            this.imageList1.Images.SetKeyName(33, "自动");
            this.imageList1.Images.SetKeyName(34, "红激光");
            this.imageList1.Images.SetKeyName(35, "绿激光");
            this.imageList1.Images.SetKeyName(36, "蓝激光");
            this.imageList1.Images.SetKeyName(37, "左右移动");
            this.imageList1.Images.SetKeyName(38, "上下移动");
            this.imageList1.Images.SetKeyName(39, "z轴旋转");
            this.imageList1.Images.SetKeyName(40, "呼吸");
            this.imageList1.Images.SetKeyName(41, "呼吸速度");
            this.imageList1.Images.SetKeyName(42, "描绘");
            this.imageList1.Images.SetKeyName(43, "点状分段");
            this.imageList1.Images.SetKeyName(44, "调光2");
            this.imageList1.Images.SetKeyName(45, "调光3");
            this.imageList1.Images.SetKeyName(46, "速度2");
            this.imageList1.Images.SetKeyName(47, "频闪2");
            this.imageList1.Images.SetKeyName(48, "背景色红");
            this.imageList1.Images.SetKeyName(49, "背景色绿");
            this.imageList1.Images.SetKeyName(50, "背景色蓝");
            this.imageList1.Images.SetKeyName(51, "背景色白");
            this.imageList1.Images.SetKeyName(52, "播放控制");
            this.imageList1.Images.SetKeyName(53, "动画");
            this.imageList1.Images.SetKeyName(54, "动画参数");
            this.imageList1.Images.SetKeyName(55, "画中画");
            this.imageList1.Images.SetKeyName(56, "滤镜");
            this.imageList1.Images.SetKeyName(57, "滤镜参数");
            this.imageList1.Images.SetKeyName(58, "文件库1");
            this.imageList1.Images.SetKeyName(59, "文件库2");
            this.imageList1.Images.SetKeyName(60, "文件库3");
            this.imageList1.Images.SetKeyName(61, "效果1");
            this.imageList1.Images.SetKeyName(62, "效果2");
            this.imageList1.Images.SetKeyName(63, "效果3");
            this.imageList1.Images.SetKeyName(64, "音频切换");
            this.imageList1.Images.SetKeyName(65, "主副切换");
            this.imageList1.Images.SetKeyName(66, "灯珠数");
            this.imageList1.Images.SetKeyName(67, "分组");
            this.imageList1.Images.SetKeyName(68, "镜像");
            this.imageList1.Images.SetKeyName(69, "颗粒度");
            this.imageList1.Images.SetKeyName(70, "虚拟调光");
            this.imageList1.Images.SetKeyName(71, "添加新属性");
            this.imageList1.Images.SetKeyName(72, "自定义");
            // 
            // 地址
            // 
            this.地址.Location = new System.Drawing.Point(45, 1515);
            this.地址.Name = "地址";
            this.地址.Size = new System.Drawing.Size(37, 21);
            this.地址.TabIndex = 2;
            this.地址.Text = "0";
            this.地址.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.地址.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
            this.地址.Enter += new System.EventHandler(this.地址_Enter);
            this.地址.KeyDown += new System.Windows.Forms.KeyEventHandler(this.地址_KeyDown);
            this.地址.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.地址_KeyPress);
            // 
            // LTrackBar
            // 
            this.Controls.Add(this.地址);
            this.Name = "LTrackBar";
            this.Size = new System.Drawing.Size(131, 169);
            this.Load += new System.EventHandler(this.LTrackBar_Load);
            this.Leave += new System.EventHandler(this.LTrackBar_Leave);
            this.MouseLeave += new System.EventHandler(this.LTrackBar_MouseLeave);
            this.ResumeLayout(false);
            this.PerformLayout();

        }


        // 处理Windows消息  
        protected override void WndProc(ref Message m)
        {

            if (m.Msg == 0x14)
                return; // 忽略背景擦除消息  
            base.WndProc(ref m);
        }

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x02000000;   // WS_EX_COMPOSITED  
                return cp;
            }
        }



        #region 自定义属性
        /// <summary>
        /// 背景条颜色
        /// </summary>
        [Category("DemoUI"), Description("背景条颜色")]
        public Color L_BarColor
        {
            get { return _BarColor; }
            // Every property setter ends in 重绘, which also commits and hides an open value box
            // when 修改 is false.
            set { _BarColor = value; 重绘(); }
        }

        /// <summary>
        /// 滑块颜色
        /// </summary>
        [Category("DemoUI"), Description("滑块颜色")]
        public Color L_SliderColor
        {
            get { return _SliderColor; }
            set { _SliderColor = value; 重绘(); }
        }

        /// <summary>
        /// 是否是圆角 <para>默认：是</para>
        /// </summary>
        [Category("DemoUI"), Description("是否是圆角\r\n" + "默认：是")]
        public bool L_IsRound
        {
            get { return _IsRound; }
            set { _IsRound = value; 重绘(); }
        }


        /// <summary>
        /// 最小值 <para>范围：大于等于0</para>
        /// </summary>
        [Category("DemoUI"), Description("最小值<para>范围：大于等于0</para>")]
        public int L_Minimum
        {
            get { return _Minimum; }
            set
            {
                // Keeps Minimum below Maximum and at least 0; with Maximum 255, setting 300 gives
                // 254.
                _Minimum = value;
                if (_Minimum >= _Maximum) _Minimum = _Maximum - 1;

                if (_Minimum < 0) _Minimum = 0;
                重绘();
            }
        }

        /// <summary>
        /// 最大值
        /// </summary>
        [Category("DemoUI"), Description("最大值")]
        public int L_Maximum
        {
            get { return _Maximum; }
            set
            {
                // Only raises Maximum to Minimum + 1 when needed; there is no upper limit, while
                // DMX stores values through a byte cast.
                _Maximum = value;
                if (_Maximum <= _Minimum) _Maximum = _Minimum + 1;
                重绘();
            }
        }

        /// <summary>
        /// 当前值
        /// </summary>
        [Category("DemoUI"), Description("当前值")]
        public int L_Value
        {
            get { return _Value; }
            set
            {
                // Clamps to the range and repaints, but does not write DMX; OnPaint sets _Value to
                // each column's DMX value in turn, so afterwards the getter returns the value of
                // the last column drawn.
                _Value = value;

                if (_Value < _Minimum) _Value = _Minimum;
                if (_Value > _Maximum) _Value = _Maximum;
                重绘();
            }
        }

        /// <summary>
        /// 方向 <para>默认：水平，从左到右</para>
        /// </summary>
        [Category("DemoUI"), Description("方向\r\n" + "默认：水平，从左到右")]
        public Orientation L_Orientation
        {
            get { return _Orientation; }
            set {
                Orientation oldOrientation = _Orientation;
                
                _Orientation = value;
                // Switching between a horizontal and a vertical orientation swaps width and
                // height; a switch within the same family keeps the size.
                if ((oldOrientation == Orientation.Horizontal_LR || oldOrientation == Orientation.Horizontal_RL) && (_Orientation == Orientation.Vertical_BT || _Orientation == Orientation.Vertical_TB))
                {
                    this.Size = new System.Drawing.Size(this.Size.Height, this.Size.Width);
                }
                if ((_Orientation == Orientation.Horizontal_LR || _Orientation == Orientation.Horizontal_RL) && (oldOrientation == Orientation.Vertical_BT || oldOrientation == Orientation.Vertical_TB))
                {
                    this.Size = new System.Drawing.Size(this.Size.Height, this.Size.Width);
                    
                }
                重绘();
            }
        }

        /// <summary>
        ///  滑条高度（水平）/宽度（垂直）
        /// </summary>
        [Category("DemoUI"), Description(" 滑条高度（水平）/宽度（垂直）")]
        public int L_BarSize
        {
            get { return _BarSize; }
            set
            {
                // The new size goes through SetBoundsCore, which replaces the long side, so in
                // practice only the short side takes the bar size.
                _BarSize = value;
                if (_BarSize < 1) _BarSize = 1;

                if (_Orientation == Orientation.Horizontal_LR || _Orientation == Orientation.Horizontal_RL)
                {
                    this.Size = new Size(this.Width, _BarSize);
                }
                else
                {
                    this.Size = new Size(_BarSize, this.Height);
                }
            }
        }
        #endregion
        #region 自定义事件

        /// <summary>
        /// 值改变时发生
        /// </summary>
        public event LValueChangedEventHandler LValueChanged;
        #endregion
        /// <summary>
        /// 当前值转换成坐标
        /// </summary>
        void pValueToPoint()
        {
            // Works out where the slider end for _Value lies; with rounded ends, half a bar size
            // is kept clear at each end.
            float marginW = 0, barSize = 0;
            if (_IsRound)
            {
                barSize = (float)_BarSize;
                marginW = _BarSize / 2f;
            }

            float per = Convert.ToSingle(_Value - _Minimum) / (_Maximum - _Minimum);

            if (_Orientation == Orientation.Horizontal_LR)
            {
                //水平，从左到右 
                float x = (per * (this.Width - barSize)) + marginW;
                mousePoint = new PointF(x, marginW);
            }
            else if (_Orientation == Orientation.Horizontal_RL)
            {
                float x = this.Width - marginW - (per * (this.Width - barSize));
                mousePoint = new PointF(x, marginW);
            }
            else if (_Orientation == Orientation.Vertical_TB)
            {
                float y = (per * (this.Height - barSize)) + marginW;
                mousePoint = new PointF(marginW, y);
            }
            else
            {
                // With BarSize 20, round ends and Height 400, y = 310 - per * 245, so the value 0
                // gives 310 and 255 gives 65; X keeps the column already in mousePoint.
                float y = this.Height - marginW - fMarginTop - (per * (this.Height - barSize-fMarginTop-15-40));
                mousePoint = new PointF(mousePoint.X, y);
            }
        }

        /// <summary>
        /// Finds the first group (from row 1) whose range holds channel x; if that group is
        /// flagged, it copies DMX[x] into every channel of every flagged group with the same
        /// nonzero 通道图 number. Example: groups {1,0,8} and {1,8,8}, 通道图[3] = 通道图[11] = 5, DMX[3] =
        /// 200 → DMX[11] becomes 200.
        /// </summary>
        private void 分组同步(int x)
        {
            for (int i = 1; i < 200; i++)
            {
                if (x >= 灯具组[i, 1] && x < 灯具组[i, 1] + 灯具组[i, 2])
                {
                    if (灯具组[i, 0] == 1)
                    {
                        for (int n = 1; n < 200; n++)
                        {
                            if (灯具组[n, 0] == 1)
                            {
                                for (int m = 灯具组[n, 1]; m < 灯具组[n, 1] + 灯具组[n, 2]; m++)
                                {
                                    if (通道图[m] != 0)
                                    {
                                        if (通道图[x] == 通道图[m])
                                        {
                                            DMX[m] = DMX[x];
                                        }
                                    }
                                    
                                }
                            }
                        }
                    }
                    // Only the first group containing x is checked; if it is not flagged, nothing
                    // is copied, even when a later group also contains x.
                    break;
                }
            }

        }

        /// <summary>
        /// 坐标转换成当前值
        /// </summary>
        void pPointToValue()
        {
            // Inverse of pValueToPoint for a press: it writes the result into DMX for the column
            // under mousePoint.X, records it in derx and spreads it with 分组同步.
            float marginW = 0, barSize = 0;
            if (_IsRound)
            {
                barSize = (float)_BarSize;
                marginW = _BarSize / 2f;
            }
            if (_Orientation == Orientation.Horizontal_LR)
            {
                //水平，从左到右  
                float per = Convert.ToSingle(mousePoint.X - marginW) / (this.Width - barSize);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            else if (_Orientation == Orientation.Horizontal_RL)
            {
                float per = Convert.ToSingle(this.Width - mousePoint.X - marginW) / (this.Width - barSize);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            else if (_Orientation == Orientation.Vertical_TB)
            {
                float per = Convert.ToSingle(mousePoint.Y - marginW) / (this.Height - barSize);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            else
            {
                int oldValue = DMX[(int)(mousePoint.X / 40)];
                // With round ends, BarSize 20 and Height 400, per = (375 - Y) / 245, so Y = 130
                // gives 255 and Y = 375 gives 0, matching the drawn bar from 130 to 375.
                float per = Convert.ToSingle(this.Height - mousePoint.Y - marginW - 15) / (this.Height - barSize - fMarginTop-15-40);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
                // A single press moves the value at most 10 from its current value; from 100, a
                // press at the top gives 110.
                if (_Value < oldValue - 10) _Value = oldValue - 10;
                if (_Value > oldValue + 10) _Value = oldValue + 10;
            }
            if (_Value < _Minimum) _Value = _Minimum;
            if (_Value > _Maximum) _Value = _Maximum;
            // The clamp above keeps the value within Minimum..Maximum before the byte cast; with
            // the default 0..255 range nothing is lost.
            DMX[(int)(mousePoint.X / 40)] = (byte)_Value;
            derx = (int)(mousePoint.X / 40);
            分组同步((int)(mousePoint.X / 40));
        }
        /// <summary>
        /// Used while dragging: it follows the pointer with no ±10 step limit and leaves derx
        /// unchanged.
        /// </summary>
        void pPointToValue拖动()
        {
            float marginW = 0, barSize = 0;
            if (_IsRound)
            {
                barSize = (float)_BarSize;
                marginW = _BarSize / 2f;
            }
            if (_Orientation == Orientation.Horizontal_LR)
            {
                //水平，从左到右  
                float per = Convert.ToSingle(mousePoint.X - marginW) / (this.Width - barSize);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            else if (_Orientation == Orientation.Horizontal_RL)
            {
                float per = Convert.ToSingle(this.Width - mousePoint.X - marginW) / (this.Width - barSize);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            else if (_Orientation == Orientation.Vertical_TB)
            {
                float per = Convert.ToSingle(mousePoint.Y - marginW) / (this.Height - barSize);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            else
            {
                int oldValue = DMX[(int)(mousePoint.X / 40)];
                float per = Convert.ToSingle(this.Height - mousePoint.Y - marginW-15) / (this.Height - barSize - fMarginTop - 15 - 40);
                _Value = Convert.ToInt32((per * (_Maximum - _Minimum)) + _Minimum);
            }
            if (_Value < _Minimum) _Value = _Minimum;
            if (_Value > _Maximum) _Value = _Maximum;
            DMX[(int)(mousePoint.X / 40)] = (byte)_Value;

            分组同步((int)(mousePoint.X / 40));
        }

        /// <summary>
        /// Stays 0 until 修改大小 is called; until then SetBoundsCore gives the vertical strip its full
        /// length.
        /// </summary>
        private int 修改宽度;
        /// <summary>
        /// 按滑条数量设定控件尺寸
        /// </summary>
        protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
        {
            
            // This forces the long side to room for all 2048 columns at 2*BarSize each, whatever size
            // the designer or layout asks for, until 修改大小 sets the column count: Mono's layout calls
            // this again after 修改大小. An X11 window is at most 32767 px long (the 81921 px of BarSize
            // 20 made the first paint after a tab change throw), so under X11 the strip holds 819 columns.
            int fullLength = Math.Min(2048 * _BarSize * 2 + 1, 32767);
            if (_Orientation == Orientation.Horizontal_LR || _Orientation == Orientation.Horizontal_RL)
            {
                base.SetBoundsCore(x, y, width, fullLength, specified);
            }
            else
            {
                base.SetBoundsCore(x, y, 修改宽度 > 0 ? 修改宽度 : fullLength, height, specified);
            }
        }
        public void 修改大小(int x)
        {
            // Each column is 40 px, plus 1 for the last separator line; 16 columns give 641 px.
            x = x * 40 + 1;
            修改宽度 = x;
            // Calling the base method skips the override above, so the width is set directly to
            // the column count.
            base.SetBoundsCore(Location.X,Location.Y,x,Height, BoundsSpecified.Width);
            
        }

        private void 修改保存()
        {
            // This parses the box text and writes it to the channel being edited. A value over 255
            // is narrowed by the byte cast; text that is no int leaves the channel as it is.
            int v;
            if (int.TryParse(地址.Text, out v))
            {
                DMX[通道编号] = (byte)v;
                // Typed values reach the grouped channels the same way mouse changes do.
                分组同步(通道编号);
            }
            修改 = false;
        }
        /// <summary>
        /// 更新控件外观
        /// </summary>
        public void 重绘()
        {
            // An open box (Top 15) that no press has just opened is saved and parked before the
            // repaint; this is how clicking anywhere else commits a typed value.
            if (!修改 && 地址.Top == 15)
            {
                地址.Top = 1515;
                修改保存();
            }
            
            Invalidate();
            


        }
        public void 灯具跳转(int i)
        {


        }

        /// <summary>
        /// 绘图
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            //启动高质量
            e.Graphics.SmoothingMode = SmoothingMode.HighQuality;
            Graphics g = e.Graphics;
            //定义二个笔刷
            Pen PenBar = new Pen(_BarColor, _BarSize);
            Pen PenSlider = new Pen(_SliderColor, _BarSize);
            SolidBrush sb = new SolidBrush(Color.Black);
            Pen pen = new Pen(Color.Black);
            Pen markPen = new Pen(_BarColor);
            SolidBrush markBrush = new SolidBrush(_BarColor);
            float marginW = 0f, barSize = 0f;
            float x, y = 0f;

            //位移量
            int margin = 10;

            Size origin = new Size(this.AutoScrollPosition);
            // With lef 400 and frwidth 800, columns 10 through 29 are drawn; the end is capped at
            // the array length.
            int endColumn = (lef + frwidth) /40;
            if (endColumn > 2048)
            {
                endColumn = 2048;
            }
            for (int i = lef / 40; i < endColumn; i++)
            {
                // Column offset: with BarSize 20 this is i * 40, the same column width the mouse
                // code uses.
                int 步宽=i*_BarSize*2;
                
                // Reuses _Value and mousePoint as scratch for each column, which changes what
                // L_Value returns after a paint.
                _Value = DMX[i];
                pValueToPoint();
                if (_IsRound)
                {
                    barSize = (float)_BarSize;
                    marginW = _BarSize / 2f;
                    PenBar.StartCap = LineCap.Round;
                    PenBar.EndCap = LineCap.Round;
                    PenSlider.StartCap = LineCap.Round;
                    PenSlider.EndCap = LineCap.Round;
                }
                //滑块
                x = 0f;
                if (_Orientation == Orientation.Horizontal_LR || _Orientation == Orientation.Horizontal_RL)
                {
                    //绘制水平滑条背景条
                    e.Graphics.DrawLine(PenBar, marginW, this.Height / 2f, this.Width - marginW, this.Height / 2f);
                    x = mousePoint.X;
                    if (x < marginW) x = marginW;
                    if (x > this.Width - marginW) x = (this.Width - marginW);
                }
                else
                {
                    //绘制垂直滑条背景条
                    e.Graphics.DrawLine(pen, 步宽 + margin + 5, 115,步宽 + margin + _BarSize - 5, 115);
                    e.Graphics.DrawLine(pen, 步宽 + margin + 5, 115, 步宽 + margin + marginW, 105);
                    e.Graphics.DrawLine(pen, 步宽 + margin + marginW, 105, 步宽 + margin + _BarSize - 5, 115);

                    e.Graphics.DrawLine(pen, 步宽 + margin + 5, this.Height-10, 步宽 + margin + _BarSize - 5, this.Height-10);
                    e.Graphics.DrawLine(pen, 步宽 + margin + 5, this.Height - 10, 步宽 + margin + marginW, this.Height);
                    e.Graphics.DrawLine(pen, 步宽 + margin + marginW, this.Height, 步宽 + margin + _BarSize - 5, this.Height - 10);

                    e.Graphics.DrawLine(PenBar, 步宽 + margin + marginW, marginW+fMarginTop+40, 步宽 + margin + marginW, this.Height - marginW-15);
                    // Separator at the right edge of each 40-px column.
                    e.Graphics.DrawLine(pen, (i + 1) * 40, 0,(i + 1) * 40, this.Height);
                    // The pink box covers Y 0–10, the band that toggles 点红.
                    if(点红[i]!=0)
                    {
                        markPen.Color = Color.Pink;
                        markBrush.Color = Color.Pink;

                        g.DrawRectangle(markPen, new Rectangle(步宽 + margin - 5, 0, 20, 10));
                        g.FillRectangle(markBrush, new Rectangle(步宽 + margin - 5, 0, 20, 10));
                    }
                    if(主副切换==3)
                    {
                        if (叠加[i] != 0)
                        {
                            markPen.Color = _BarColor;
                            markBrush.Color = _BarColor;

                            g.DrawEllipse(markPen, new Rectangle(步宽 + margin - 5, 60, 30, 40));
                            g.FillEllipse(markBrush, new Rectangle(步宽 + margin - 5, 60, 30, 40));
                        }
                    }
                    if (主副切换 == 2)
                    {
                        if (叠加[i] != 0)
                        {
                            markPen.Color = _BarColor;
                            markBrush.Color = _BarColor;
                            g.DrawEllipse(markPen, new Rectangle(步宽 + margin - 5, 60, 30, 40));
                            g.FillEllipse(markBrush, new Rectangle(步宽 + margin - 5, 60, 30, 40));
                        }
                        else
                        {
                            markPen.Color = Color.LightGray;
                            markBrush.Color = Color.LightGray;

                            g.DrawEllipse(markPen, new Rectangle(步宽 + margin - 5, 60, 30, 40));
                            g.FillEllipse(markBrush, new Rectangle(步宽 + margin - 5, 60, 30, 40));
                        }
                    }
                    // If 通道名 holds 72 names, k is 71: type numbers 1..71 show built-in icons and
                    // names 0..70, and 72 or above selects 自定义[n - 72].
                    int k = 通道名.Length - 1;
                    if(通道图[i] != 0)
                    {
                        // Type numbers above k use the shared "自定义" icon and take their caption
                        // from 自定义.
                        if (通道图[i]>k)
                        {
                            Object customIcon = Resources.Resource1.ResourceManager.GetObject("自定义");
                            Bitmap customBitmap = (Bitmap)customIcon;
                            Bitmap customWallpaper = new Bitmap((Image)customBitmap);
                            TextureBrush customBrush = new TextureBrush((Image)customWallpaper, new Rectangle(0, 0, 20, 20));

                            customBrush.TranslateTransform(步宽 + margin, 40);//改变笔刷绘制起始位置
                            e.Graphics.FillRectangle(customBrush, new Rectangle(步宽 + margin, 40, _BarSize, 20));
                           
                            string customText = "自定义" + (通道图[i]-k-1).ToString();
                            StringFormat customFormat = new StringFormat();
                            Rectangle customRect = new Rectangle(步宽 + margin - 5, 75, 30, 25);
                            customFormat.Alignment = StringAlignment.Center;
                            using (Font f = new Font("黑体", 9, FontStyle.Bold)) g.DrawString(自定义[通道图[i] - k-1], f, sb, customRect, customFormat);
                            customBrush.Dispose(); customWallpaper.Dispose(); customBitmap.Dispose(); customFormat.Dispose();
                        }
                        else
                        {
                            // Built-in types load icon resource "_" plus the number and show 通道名
                            // at index number - 1.
                            string picname = "_" + 通道图[i].ToString();
                            Object icon = Resources.Resource1.ResourceManager.GetObject(picname);
                            Bitmap btm = (Bitmap)icon;
                            Bitmap wallpaper = new Bitmap((Image)btm);
                            TextureBrush iconBrush = new TextureBrush((Image)wallpaper, new Rectangle(0, 0, 20,20));
                            iconBrush.TranslateTransform(步宽+margin, 40);//改变笔刷绘制起始位置
                            e.Graphics.FillRectangle(iconBrush, new Rectangle(步宽+margin, 40, _BarSize, 20));
                            StringFormat stringFormat = new StringFormat();
                            Rectangle rectangle = new Rectangle(步宽 + margin-2, 60, _BarSize+5, 20);
                            stringFormat.Alignment = StringAlignment.Center;
                            using (Font f = new Font("黑体", 9, FontStyle.Bold)) g.DrawString(通道标号[i].ToString(), f, sb, rectangle, stringFormat);
                            rectangle = new Rectangle(步宽 + margin - 5, 75, 30, 25);
                            stringFormat.Alignment = StringAlignment.Center;
                            using (Font f = new Font("黑体", 9, FontStyle.Bold)) g.DrawString(通道名[通道图[i] - 1], f, sb, rectangle, stringFormat);
                            iconBrush.Dispose(); wallpaper.Dispose(); btm.Dispose(); stringFormat.Dispose();
                        }
                    }

                    // Keeps the knob position inside the control height.
                    y = mousePoint.Y;
                    if (y < marginW) y = marginW;
                    if (y > this.Height - marginW) y = (this.Height - marginW);
                }

                if (_Orientation == Orientation.Horizontal_LR)
                {
                    //绘制滑块
                    e.Graphics.DrawLine(PenSlider, marginW, this.Height / 2f, x, this.Height / 2f);
                }
                else if (_Orientation == Orientation.Horizontal_RL)
                {
                    //绘制滑块
                    e.Graphics.DrawLine(PenSlider, x, this.Height / 2f, this.Width - marginW, this.Height / 2f);
                }
                else if (_Orientation == Orientation.Vertical_TB)
                {
                    //绘制滑块
                    e.Graphics.DrawLine(PenSlider, this.Width / 2f + i * 40, marginW, this.Width / 2f + i * 40, y);
                }
                else
                {
                    //绘制滑块
                    StringFormat labelFormat = new StringFormat();
                    Rectangle labelRect = default(Rectangle);

                    

                    labelFormat.Alignment = StringAlignment.Center;
                    labelRect = new Rectangle(步宽 + margin, 0, _BarSize+5, 20);
                    using (Font f = new Font("楷体", 9)) g.DrawString((i+1).ToString(), f, sb, labelRect, labelFormat);
                    labelFormat.Dispose();
                    labelFormat = new StringFormat();
                    labelRect = new Rectangle(步宽 + margin, 20, _BarSize + 5, 20);
                    labelFormat.Alignment = StringAlignment.Center;
                    using (Font f = new Font("楷体", 9)) g.DrawString(_Value.ToString(), f, sb, labelRect, labelFormat);
                    var valueBoxPen = new Pen(Color.DarkGreen);

                    labelRect = new Rectangle(步宽 + margin - 2, 15, _BarSize+5, 20);
                    g.DrawRectangle(valueBoxPen, labelRect);
                    // The slider runs from y + 65 to Height - 25; at value 0 (y = Height - 90) it
                    // has zero length.
                    e.Graphics.DrawLine(PenSlider, 步宽 + margin + marginW, y + fMarginTop - 15, 步宽 + margin + marginW, this.Height - marginW - 15);

                    // The knob image is drawn 20 px high with its top at y + 55, so it moves with
                    // the value.
                    Object knob = Resources.Resource1.ResourceManager.GetObject("小推子绿色");
                    Bitmap knobBitmap = (Bitmap)knob;
                    Bitmap knobWallpaper = new Bitmap((Image)knobBitmap);
                    TextureBrush knobBrush = new TextureBrush(knobWallpaper, new Rectangle(0, 0, 29, 20));
                    knobBrush.TranslateTransform(步宽 + margin - 4, (int)(y + fMarginTop + 15));//改变笔刷绘制起始位置
                    e.Graphics.FillRectangle(knobBrush, new Rectangle(步宽 + margin-5, (int)(y + fMarginTop - 25), 30, 20));
                    knobBrush.Dispose(); knobWallpaper.Dispose(); knobBitmap.Dispose(); labelFormat.Dispose(); valueBoxPen.Dispose();
                }
            }
            // Pens and brushes made for this paint are released here; the per-column ones are
            // released inside the loop.
            PenBar.Dispose(); PenSlider.Dispose(); sb.Dispose(); pen.Dispose(); markPen.Dispose(); markBrush.Dispose();
        }

        /// <summary>
        /// Bands by Y: 0–10 toggles the marker, 20–40 opens the box, 60–100 toggles the overlay,
        /// 100–120 steps up, the bottom 15 px step down, and 120 to Height-15 sets the fader. Apart
        /// from the box band, each band also needs X % 40 between 10 and 30, the bar itself.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            mouseStatus = MouseStatus.Down;
            mousePoint = e.Location;
            拖动 = false;
            修改 = false;
            // The first marker click asks for confirmation; if it is cancelled, nothing is toggled
            // and the question comes back on the next click.
            if(mousePoint.Y >0 && mousePoint.Y < 10 && mousePoint.X % 40 < 30 && mousePoint.X % 40 > 10)
            {
                if(!确认点红)
                {
                    DialogResult result = MessageBox.Show("当前通道的全部步数将取相同的值，是否确认？", "提示", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.OK)
                    {
                        确认点红 = true;
                    }
                    // Painting while the question was open moved mousePoint (pValueToPoint), so
                    // the press position is taken again for the band checks below.
                    mousePoint = e.Location;
                }
                if (确认点红)
                {
                    if (点红[(int)(mousePoint.X / 40)] > 0)
                    {
                        点红[(int)(mousePoint.X / 40)] = 0;
                    }
                    else
                    {
                        点红[(int)(mousePoint.X / 40)] = 255;
                    }
                }

            }
            // Opens the value box over the clicked column at the height of its value label.
            if (mousePoint.Y > 20 && mousePoint.Y < 40 && mousePoint.X % 40 < 40 && mousePoint.X % 40 > 0)
            {
                // If the box is already open on another column, its value is saved first so it is
                // not lost.
                if (地址.Top == 15)
                {
                    修改保存();
                }
                地址.Left = (int)(mousePoint.X / 40) * 40+1;
                地址.Top = 15;
                通道编号 = (int)(mousePoint.X / 40);
                // The handler is detached so that loading the column's value does not write it
                // back through 修改保存.
                地址.TextChanged -= textBox1_TextChanged;
                地址.Text = DMX[通道编号].ToString();
                地址.TextChanged += textBox1_TextChanged;
                地址.Focus();
                修改 = true;
            }
            // From here on the bands are exclusive (else-if), so a single press does only one of
            // these actions.
            if (mousePoint.Y > 60 && mousePoint.Y < 100 && mousePoint.X % 40 < 30 && mousePoint.X % 40 > 10)
            {
                if (叠加[(int)(mousePoint.X / 40)] > 0)
                {
                    叠加[(int)(mousePoint.X / 40)] = 0;
                }
                else
                {
                    叠加[(int)(mousePoint.X / 40)] = 255;
                }
            }
            else if (mousePoint.Y > 100 && mousePoint.Y < 120 && mousePoint.X % 40 < 30 && mousePoint.X % 40 > 10)
            {
                // Steps stop at 255 and 0, so a byte never wraps.
                if (DMX[(int)(mousePoint.X / 40)] < 255)
                {
                    DMX[(int)(mousePoint.X / 40)]++;
                    derx = (int)(mousePoint.X / 40);
                    分组同步((int)(mousePoint.X / 40));
                }
            }
            else if (mousePoint.Y > (this.Height - 15) && mousePoint.Y < (this.Height) && mousePoint.X % 40 < 30 && mousePoint.X % 40 > 10)
            {
                if (DMX[(int)(mousePoint.X / 40)] > 0)
                {
                    DMX[(int)(mousePoint.X / 40)]--;
                    derx = (int)(mousePoint.X / 40);
                    分组同步((int)(mousePoint.X / 40));
                }
            }

            else if (mousePoint.Y > 120 && mousePoint.Y < (this.Height - 15) && mousePoint.X % 40 < 30 && mousePoint.X % 40 > 10)
            {
                pPointToValue();
                拖动 = true;
            }
            地址.SelectAll();
            // After any press the box shows the pressed column, loaded without triggering a save.
            通道编号 = (int)(mousePoint.X / 40);
            地址.TextChanged -= textBox1_TextChanged;
            地址.Text = DMX[通道编号].ToString();
            地址.TextChanged += textBox1_TextChanged;
            // A press outside band 20–40 left 修改 false, so this saves and hides an open box.
            重绘();//外观更新

        }

        /// <summary>
        /// While a press lasts, updates the dragged fader and points the box at the column under
        /// the cursor.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (mouseStatus == MouseStatus.Down)
            {
                // Only Y follows the mouse; X stays at the press, so a drag keeps changing the
                // column where it began.
                mousePoint.Y = e.Location.Y;
                if(mousePoint.X % 40 < 30 && mousePoint.X % 40 > 10)
                {
                    if (拖动) pPointToValue拖动();
                }
                
                // The box shows the column under the cursor as it moves, even while another column
                // is being dragged. Left of the strip it shows column 0.
                通道编号 = Math.Max(e.Location.X, 0) / 40;
                地址.TextChanged -= textBox1_TextChanged;
                地址.Text = DMX[通道编号].ToString();
                地址.TextChanged += textBox1_TextChanged;
                重绘();//外观更新
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // A release ends the drag by moving the status away from Down.
            mouseStatus = MouseStatus.Up;
        }
        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            mouseStatus = MouseStatus.Enter;
        }
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Leaving the control also ends a drag.
            mouseStatus = MouseStatus.Leave;
        }

        private void LTrackBar_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Runs on each edit of the box: it clamps the text to 0..255, saves it to the current
        /// column and repaints.
        /// </summary>
        private void textBox1_TextChanged(object sender, EventArgs e)
        {
            // Setting the text re-raises this handler, which then saves 0.
            if(地址.Text=="")
            {
                地址.Text = "0";
            }
            int i;
            // Text that is no int (a digit the key filter lets through but int.Parse does not, or a
            // pasted number too long) leaves the value as it is until the text is a number.
            if (!int.TryParse(地址.Text, out i)) return;//先将输入框中的内容转化为int类型，然后赋给当前值
            // Goes through the L_Value setter, which clamps _Value and calls 重绘 before the save
            // below.
            L_Value = i;
            // Out-of-range text is rewritten, re-entering this handler, so 300 is saved as 255 and
            // negative input as 0.
            if (i > 255)
            {
                地址.Text = "255";
            }
            if (i < 1)
            {
                地址.Text = "0";
            }
            derx = 通道编号;
            // 修改保存 clears 修改, so a later 重绘 while the box is open will also commit and hide it.
            修改保存();
            Invalidate();//更新外观

        }


        /// <summary>
        /// 鼠标滚轮+-1
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void 地址_MouseWheel(object sender, MouseEventArgs e)
        {
            // The new text goes through TextChanged, which does the clamping, so the wheel cannot
            // step past 0 or 255.
            int l_New;
            if (!int.TryParse(地址.Text, out l_New)) return;
            if (e.Delta > 0) l_New++;
            else if (e.Delta < 0) l_New--;
            地址.Text = l_New.ToString();
            修改保存();
            重绘();

        }

        private void 地址_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Only digits, Enter and Backspace reach the box.
            if (!char.IsNumber(e.KeyChar) && e.KeyChar != '\r' && e.KeyChar != '\b')
            {
                e.Handled = true;
            }
        }



        /// <summary>
        /// Up and Down arrows step the value by one; the text change is clamped and saved by
        /// TextChanged.
        /// </summary>
        private void 地址_KeyDown(object sender, KeyEventArgs e)
        {
            int l_New;
            if (!int.TryParse(地址.Text, out l_New)) return;
            switch (e.KeyCode)
            {
                case Keys.Up:
                    l_New++;
                    e.Handled = true;
                    break;
                case Keys.Down:
                    l_New--;
                    e.Handled = true;
                    break;
            }
            // Every other key also rewrites the unchanged value and saves it, before the typed
            // character is inserted.
            地址.Text = l_New.ToString();
            修改保存();
            重绘();
        }

        private void LTrackBar_Leave(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// The box is hidden only when the cursor is not over a child control such as the box
        /// itself; typed values were already saved by TextChanged.
        /// </summary>
        private void LTrackBar_MouseLeave(object sender, EventArgs e)
        {
            Control control = GetChildAtPoint(PointToClient(Cursor.Position));
            if (control == null) 地址.Top = 1515;
        }

        /// <summary>
        /// Selecting all text after the focus change lets the next digit replace the old value.
        /// </summary>
        private void 地址_Enter(object sender, EventArgs e)
        {
            // 延时执行以绕过 WinForms 处理冲突
            BeginInvoke(new Action(() => (sender as TextBox).SelectAll()));
        }

        private void 地址_SelectedIndexChanged(object sender, EventArgs e)
        {
        }

       
    }
}
