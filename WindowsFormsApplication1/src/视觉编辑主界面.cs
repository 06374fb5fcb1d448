/*
 * Holds the editor window's shared state: project, material, recording and DMX byte buffers, the
 * scene, channel and dimmer control arrays, the timeline and audio-analysis fields, and the byte
 * helpers the other partial files call. The constructor sets fsize to 2048 before sizing the
 * fsize-based buffers. It then builds the scene, channel-pick and dimmer controls in code, loads
 * lists and parameters, checks the stored registration code and maximises the window. The ByteCopy
 * overloads either copy byte ranges or read and write little-endian integers of a chosen byte
 * width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// TrimEnd strips any trailing slash or backslash, so later code can append its own
        /// separator without doubling it.
        /// </summary>
        public string 根目录 = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
        public string 文件路径;
        public string 视觉版本号 = "5.0";
        string 文件筛选 = "工程文件|*.ivd";
        public string RegistryPath = @"HKEY_CURRENT_USER\Software\视觉编辑";
        public string RegistryKeyName = "注册码";
        public string SecretKey;
        string PipeName = "DrumPipe";
        Process Parser = Process.GetCurrentProcess();
        public static class SR
        {
            /// <summary>
            /// Only swaps underscores for spaces, so "Open_File" comes back as "Open File"; nothing
            /// is looked up.
            /// </summary>
            public static string GetString(string name) { return name.Replace('_', ' '); }
        }

        public Comm port = new Comm();
        /// <summary>
        /// 515 bytes is the size of one recording frame: an F8 header, a type byte, 512 DMX bytes
        /// and a checksum.
        /// </summary>
        public byte[] received_buf = new byte[515];
        public byte[] 串口录制 = new byte[0];
        int 串口接收数, 接收, 接收计数, 录制计数, 搜索长度, 关闭倒计时;
        public byte[] DMX512;
        byte[] fugai, 同步演示, 定点同步演示, 定点演示文件, 演示文件, 渐变演示, 滑步演示文件;
        /// <summary>
        /// A fixed 10485760-byte (10 MiB) project image, so writes such as the zoom byte at offset
        /// 153 never need to resize it.
        /// </summary>
        public byte[] 总工程 = new byte[10485760];
        public byte[] 效果文件 = new byte[0];
        public byte[] 滑步组 = new byte[0];
        public byte[] 灯控参数 = new byte[48];
        public byte[] 场景调光使能 = new byte[24];
        byte[] 临时复制 = new byte[1024 * 6000];
        public byte[] 临时灯库 = new byte[255];
        byte[] 临时通道数组 = new byte[4];
        public byte[] 临时通道数组值 = new byte[4];
        byte[] 录制素材文件 = new byte[1024];
        byte[] 录制临时步数 = new byte[6144000];
        byte[] 扇形 = new byte[0];
        byte[] 预埋信息 = new byte[4096], 预埋_第一步 = new byte[2048], 预埋_播放步 = new byte[2048];
        public int[,] 场景参数 = new int[24, 32];
        public byte[,] 场景调光参数 = new byte[24, 12];
        int[] 选中继电器 = new int[11];
        int[] 场景是否有数据 = new int[24];
        public int[,] 灯具组 = new int[300, 3];
        public string[] 继电器名 = new string[11];
        public CheckBox[] light = new CheckBox[300];
        public CheckBox[] 场景 = new CheckBox[24];
        public Label[] 固定名 = new Label[24];
        public PictureBox[] 单通道选择 = new PictureBox[16];
        public TrackBar[] 调光T = new TrackBar[12];
        public Label[] 调光value = new Label[12];
        public string qiyong = "启用", jinyong = "禁用", xinghao = "", xiangxi = "";
        int biaohao, qizhong, dangqianTd;

        List<int> tongbu = new List<int>(), tongbufugai = new List<int>();
        List<Control> 滑步块 = new List<Control>(), 滑步颜色块 = new List<Control>(), 灯具选中表 = new List<Control>();
        Label 滑步播放, 预埋播放;
        int 滑步次数, 滑步步数, 滑步间隔, 进入滑步, 是否跟随动作, 预埋倒计时, 预埋步数;
        public bool 滑步生成;
        public Color 效果颜色 = Color.FromArgb(52, 101, 164);
        public Color 滑步颜色 = Color.FromArgb(173, 127, 168);
        public Color 录制颜色 = Color.FromArgb(196, 160, 0);
        public Color 节奏颜色 = Color.FromArgb(204, 0, 0);

        int 素材校验, 录制素材校验, 复制步数, 拖拽素材列表 = 1, 播放步数, 播放计数, 步数计数, 效果选中, 选中场景, 象限相对;
        int 动作播放最大值, 效果播放最大值, 总帧数, 起点, 终点, 长度, 灯具横, 灯具纵;
        bool 素材修改保存 = true, 录制素材修改保存 = true, 工程改变, 删除状态, MouseIsDown, _suppressClick, wbmusic, _isAnalysisRunning;
        string 正在生成素材 = "", fileName, filePath, type;
        Point 终点坐标;
        Rectangle MouseRect = Rectangle.Empty;
        FormWindowState _lastState;

        public Music Music = new Music();
        // The song's player and reader, which closing the window disposes (DisposeAll).
        IWavePlayer _device => Music.device;
        WaveStream _reader => Music.reader;
        WaveStream reader;
        NLayerAudioFileReader audioFileReader;
        Mp3File mp3File;
        Bitmap resultBitmap;
        byte[] bytes;
        float[] readersamples, audioSamples;
        int sampleRate;
        int FFT_SIZE = 1024;
        const int HOP_SIZE = 512;
        const int ENERGY_HISTORY_SIZE = 43;
        double BEAT_SENSITIVITY = 1.5;
        List<int> beatPositions = new List<int>();
        List<double> energyHistory = new List<double>();
        List<float[]> spectrumFrames = new List<float[]>();
        NamedPipeClientStream pipeClient;
        CancellationTokenSource cancellationTokenSource;
        ListView 灯具搜索列表;

        public 视觉编辑主界面()
        {
            InitializeComponent();
            fsize = 2048;
            // These buffers depend on fsize, so they can only be created after it is set to 2048
            // above.
            DMX512 = new byte[fsize];
            fugai = new byte[fsize];
            同步演示 = new byte[fsize];
            配置 = new byte[12288];
            素材文件 = new byte[262144];
            临时步数 = new byte[6144000];
            // Ten fsize slices, one per centre configuration, each indexed by the configuration's
            // list index times fsize.
            中心偏移 = new byte[fsize * 10];
            自定义素材 = new string[50];
            label27.Text = ".";
            灯具搜索列表 = 灯具搜索列表A;
            非音频列表.Tag = 0;
            // Each scene toggle shares the same two handlers, so the handlers must tell scenes
            // apart from the sender or the label Tag.
            for (int i = 0; i < 24; i++)
            {
                场景[i] = new CheckBox();
                场景[i].Appearance = Appearance.Button;
                场景[i].BackColor = Color.Gainsboro;
                场景[i].CheckedChanged += 场景0_CheckedChanged;
                场景[i].Click += 场景0_Click;
                tabPage3.Controls.Add(场景[i]);
                固定名[i] = new Label();
                固定名[i].AutoSize = true;
                // The Tag holds the 0-based scene index, while the text is 1-based, so scene index
                // 0 shows "场景1".
                固定名[i].Tag = i;
                固定名[i].Text = "场景" + (i + 1);
                固定名[i].Click += 固定0_Click;
                // The name label sits inside its scene button rather than on the tab page.
                场景[i].Controls.Add(固定名[i]);
            }
            for (int i = 0; i < 16; i++)
            {
                单通道选择[i] = new PictureBox();
                单通道选择[i].Tag = i;
                // Boxes are 20 px wide and 40 px apart starting at x=10, so box 3 sits at x=130.
                单通道选择[i].SetBounds(i * 40 + 10, 0, 20, 20);
                单通道选择[i].Click += 通道选择1_Click;
                单通道选择[i].MouseUp += 通道选择1_MouseUp;
                Dmx.Controls.Add(单通道选择[i]);
            }
            for (int i = 0; i < 12; i++)
            {
                调光T[i] = new TrackBar();
                调光T[i].Orientation = System.Windows.Forms.Orientation.Vertical;
                调光T[i].Maximum = 255;
                调光T[i].TickStyle = TickStyle.None;
                // Sliders span 0..255 and sit 40 px apart, with each value label 20 px above its
                // slider at the same x.
                调光T[i].SetBounds(10 + i * 40, 30, 30, 200);
                调光T[i].Scroll += trackBar1_Scroll;
                调光T[i].ValueChanged += trackBar1_ValueChanged;
                调光value[i] = new Label();
                调光value[i].SetBounds(10 + i * 40, 10, 36, 16);
                调光value[i].Text = "0";
                panel1.Controls.Add(调光T[i]);
                panel1.Controls.Add(调光value[i]);
            }
            // Relay names default to "1".."11" from the array length.
            for (int i = 0; i < 继电器名.Length; i++) 继电器名[i] = (i + 1).ToString();
            加载宏素材列表();
            加载自定义参数();
            // The designer selects comboBox4's first channel count before it attaches
            // comboBox4_SelectedIndexChanged, so the library strip is sized for it here.
            lTrackBar2.修改大小(int.Parse(comboBox4.Text));
            string 注册码 = LoadRegistrationCode();
            try
            {
                // button44 is enabled only when a stored code exists and validates against the
                // machine code and SecretKey; otherwise it keeps its designer state.
                if (注册码 != null && ValidateRegistrationCode(GenerateMachineCode(), 注册码, SecretKey)) button44.Enabled = true;
            }
            catch (NotImplementedException) { }
            WindowState = FormWindowState.Maximized;
        }

        public void ByteCopy(byte[] dst, int dstOffset, byte[] src, int srcOffset, int count)
        {
            // Arguments run destination first, the reverse of Buffer.BlockCopy; offsets and count
            // are in bytes.
            Buffer.BlockCopy(src, srcOffset, dst, dstOffset, count);
        }

        public void ByteCopy(ref byte[] dst, int dstOffset, byte[] src, int srcOffset, int count)
        {
            // The ref overloads only forward; the caller's array reference is never replaced.
            ByteCopy(dst, dstOffset, src, srcOffset, count);
        }

        public void ByteCopy(ref byte[] dst, int dstOffset, ref byte[] src, int srcOffset, int count)
        {
            ByteCopy(dst, dstOffset, src, srcOffset, count);
        }

        /// <summary>
        /// The first argument is ignored and only selects this overload, which returns the integer.
        /// </summary>
        public int ByteCopy(int unused, byte[] src, int offset, int count)
        {
            int value = 0;
            // Reads from the highest byte down, so the first byte is least significant: bytes 00
            // 02 give 512.
            for (int i = count - 1; i >= 0; i--) value = (value << 8) | src[offset + i];
            return value;
        }

        public void ByteCopy(byte[] dst, int offset, int value, int count)
        {
            // Writes the low byte first and drops bits above 8*count, so 512 in two bytes becomes
            // 00 02 and 70000 becomes 70 11.
            for (int i = 0; i < count; i++) dst[offset + i] = (byte)(value >> (8 * i));
        }

        public void ByteCopy(ref byte[] dst, int offset, int value, int count)
        {
            ByteCopy(dst, offset, value, count);
        }
    }
}
