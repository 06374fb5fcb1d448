/*
 * Builds the editor's material lists and its drawn surfaces. Two loaders scan a folder for
 * material files by their three-letter extension, delete empty ones, and fill the list views and
 * combo box with a running number, the name and a value read from the file's bytes. The Draw
 * methods return bitmaps for the timeline rulers and layer backgrounds, the relay panel, and the
 * motion preview, which is a 240×240 grid centred on (120,120). The preview with two points turns
 * mouse positions into controller values through 坐标输出 and passes them to the step generators.
 * Shared fields such as 放大倍率, 象限相对 and comboBox3 decide sizes and encodings, so they must be set
 * before these methods run.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Rebuilds the macro list from the 宏素材 folder under 根目录. Both 宏素材 and comboBox2 are
        /// cleared first and then get one entry per file in the same order, so index n of the combo
        /// box names row n of the list.
        /// </summary>
        private void 加载宏素材列表()
        {
            comboBox2.Items.Clear();
            宏素材.Items.Clear();
            // The folder path ends in a separator because file names are appended to it directly
            // below.
            string foname = 根目录 + "\\宏素材\\";
            DirectoryInfo dir = new DirectoryInfo($@"{foname}");//实例化方法
            foreach (System.IO.FileInfo file in dir.GetFiles())//遍历目录下文件
            {

                // Names of three characters or fewer have no room for an extension and are
                // skipped.
                if (file.Name.Length > 3)
                {
                    string ext;

                    long filesize = 0;
                    // The last three characters are upper-cased, so "a.sob" and "a.SOB" are both
                    // accepted.
                    ext = file.Name.Substring(file.Name.Length - 3, 3).ToUpper();
                    if (ext == "SOB")
                    {
                        OpenFileDialog Openbin = new OpenFileDialog();
                        Openbin.FileName = foname + file.Name;
                        string 地址 = Openbin.FileName;
                        // The number is taken before the row is added, so rows are numbered 1, 2,
                        // 3 in folder order.
                        string 序号 = (宏素材.Items.Count + 1).ToString();
                        // Drops the last four characters, the dot and the three-letter extension:
                        // "宏1.SOB" becomes "宏1".
                        string 素材名 = file.Name.Substring(0, file.Name.Length - 4);

                        using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] data = new byte[Stream.Length];
                            int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                            filesize = Stream.Length;
                            Stream.Close();
                            // A zero-length file is deleted instead of listed; a failed delete is
                            // ignored and the file is simply left out of the list.
                            if (filesize == 0)
                                try
                                {
                                    System.IO.File.Delete(foname + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                            else
                            {


                                ListViewItem listitem = 宏素材.Items.Add(序号);
                                listitem.SubItems.Add(素材名);
                                // The third column shows the single byte at offset 32 of the file
                                // as a decimal number.
                                listitem.SubItems.Add(data[32].ToString());

                                comboBox2.Items.Add(素材名);
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Fills the action, slide and effect lists and the recording list from the files in path,
        /// in two passes over the folder. path is joined to file names without a separator, so it
        /// must end with one. The first pass deletes empty files and handles SOB entries; the
        /// second reads the folder again, so files deleted in the first pass are gone, and adds the
        /// SOM, SOE, SOS and SOR rows.
        /// </summary>
        private void 加载素材列表(string path)
        {


            DirectoryInfo dir = new DirectoryInfo($@"{path}");//实例化方法
            Byte 素材层 = 0;
            // Each list exists twice (…1 and …2) and both copies are refilled together below. 宏素材
            // and comboBox2 are not cleared here, so SOB rows are appended to what they already
            // hold.
            动作层素材1.Items.Clear();
            滑步跑马素材1.Items.Clear();
            效果层素材1.Items.Clear();
            动作层素材2.Items.Clear();
            滑步跑马素材2.Items.Clear();
            效果层素材2.Items.Clear();

            录制列表.Items.Clear();
            // A missing folder leaves every cleared list empty.
            if (!dir.Exists)//不存在目录就跳出
                return;
            foreach (System.IO.FileInfo file in dir.GetFiles())//遍历目录下文件
            {

                if (file.Name.Length > 3)
                {
                    string ext;

                    long filesize = 0;
                    ext = file.Name.Substring(file.Name.Length - 3, 3).ToUpper();
                    // SOB handling matches 加载宏素材列表, except the row number continues from whatever
                    // 宏素材 already contains.
                    if (ext == "SOB")
                    {
                        OpenFileDialog Openbin = new OpenFileDialog();
                        Openbin.FileName = path + file.Name;
                        string 地址 = Openbin.FileName;
                        string 序号 = (宏素材.Items.Count + 1).ToString();
                        string 素材名 = file.Name.Substring(0, file.Name.Length - 4);

                        using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] data = new byte[Stream.Length];
                            int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                            filesize = Stream.Length;
                            Stream.Close();
                            if (filesize == 0)
                                try
                                {
                                    System.IO.File.Delete(path + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                            else
                            {
                                // Index 4 of 素材文件 is set to 0 for each SOB file listed.
                                素材文件[4] = 素材层;
                                ListViewItem listitem = 宏素材.Items.Add(序号);
                                listitem.SubItems.Add(素材名);
                                listitem.SubItems.Add(data[32].ToString());

                                comboBox2.Items.Add(素材名);
                            }
                        }
                    }
                    // For SOM, SOE and SOS files this pass only deletes empty files and adds an
                    // item to 素材总表.
                    if (ext == "SOM")
                    {
                        OpenFileDialog Openbin = new OpenFileDialog();
                        Openbin.FileName = path + file.Name;
                        string 地址 = Openbin.FileName;
                        string 素材名 = file.Name.Substring(0, file.Name.Length - 4);

                        using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] data = new byte[Stream.Length];
                            int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                            filesize = Stream.Length;
                            Stream.Close();
                            if (filesize == 0)
                                try
                                {
                                    System.IO.File.Delete(path + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                        }
                        // The item is added after the using block whether or not the file was just
                        // deleted, so 素材总表 gains one item per SOM, SOE or SOS file seen.
                        素材总表.Items.Add("1");

                    }
                    if (ext == "SOE")
                    {
                        OpenFileDialog Openbin = new OpenFileDialog();
                        Openbin.FileName = path + file.Name;
                        string 地址 = Openbin.FileName;

                        string 素材名 = file.Name.Substring(0, file.Name.Length - 4);

                        using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] data = new byte[Stream.Length];
                            int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                            filesize = Stream.Length;
                            Stream.Close();
                            if (filesize == 0)
                                try
                                {
                                    System.IO.File.Delete(path + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                        }
                        素材总表.Items.Add("1");
                    }
                    if (ext == "SOS")
                    {
                        OpenFileDialog Openbin = new OpenFileDialog();
                        Openbin.FileName = path + file.Name;
                        string 地址 = Openbin.FileName;

                        string 素材名 = file.Name.Substring(0, file.Name.Length - 4);

                        using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] data = new byte[Stream.Length];
                            int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                            filesize = Stream.Length;
                            Stream.Close();
                            if (filesize == 0)
                                try
                                {
                                    System.IO.File.Delete(path + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                        }
                        素材总表.Items.Add("1");

                    }
                    // SOR files get no 素材总表 item in this pass.
                    if (ext == "SOR")
                    {
                        OpenFileDialog Openbin = new OpenFileDialog();
                        Openbin.FileName = path + file.Name;
                        string 地址 = Openbin.FileName;

                        string 素材名 = file.Name.Substring(0, file.Name.Length - 4);

                        using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            byte[] data = new byte[Stream.Length];
                            int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                            filesize = Stream.Length;
                            Stream.Close();
                            if (filesize == 0)
                                try
                                {
                                    System.IO.File.Delete(path + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                        }
                    }
                    // The sum of the bytes in 素材文件 is recomputed after every file with a long
                    // enough name; only the value after the last one remains.
                    素材校验 = 0;
                    foreach (byte value in 素材文件)
                    {
                        素材校验 += value;
                    }
                }
            }

            // Second pass: builds the visible rows.
            foreach (System.IO.FileInfo file in dir.GetFiles())//遍历目录下文件
            {
                // Unlike the first pass, the extension is not upper-cased here, so only files
                // whose extension is written in capitals get rows.
                string ext = file.Name.Length > 3 ? file.Name.Substring(file.Name.Length - 3, 3) : "";
                if (file.Name.Length > 3 && (ext == "SOM" || ext == "SOS" || ext == "SOE" || ext == "SOR"))
                {
                    OpenFileDialog Openbin = new OpenFileDialog();
                    Openbin.FileName = path + file.Name;
                    string 地址 = Openbin.FileName;
                    string 素材名 = file.Name.Substring(0, file.Name.Length - 4);
                    using (FileStream Stream = new FileStream(地址, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        byte[] data = new byte[Stream.Length];
                        int dataLength = Stream.Read(data, 0, (int)Stream.Length);
                        long filesize = Stream.Length;
                        Stream.Close();


                        if (ext == "SOM")
                        {
                            // The number comes from the …2 list and is reused for the …1 copy, so
                            // both lists show the same numbering.
                            string 序号 = (动作层素材2.Items.Count + 1).ToString();
                            ListViewItem listitem = 动作层素材2.Items.Add(序号);

                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(data[32].ToString());

                            // The same SOM row is mirrored into 动作层素材1.
                            listitem = 动作层素材1.Items.Add(序号);
                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(data[32].ToString());
                        }

                        if (ext == "SOE")
                        {
                            string 序号 = (效果层素材2.Items.Count + 1).ToString();
                            ListViewItem listitem = 效果层素材2.Items.Add(序号);

                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(data[32].ToString());

                            listitem = 效果层素材1.Items.Add(序号);
                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(data[32].ToString());
                        }

                        if (ext == "SOS")
                        {
                            string 序号 = (滑步跑马素材2.Items.Count + 1).ToString();
                            ListViewItem listitem = 滑步跑马素材2.Items.Add(序号);

                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(data[32].ToString());

                            listitem = 滑步跑马素材1.Items.Add(序号);
                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(data[32].ToString());
                        }
                        if (ext == "SOR")
                        {
                            // Recordings are numbered from 录制列表, so their numbers in 动作层素材1 can
                            // repeat numbers already used by SOM rows there.
                            string 序号 = (录制列表.Items.Count + 1).ToString();
                            ListViewItem listitem = 录制列表.Items.Add(序号);

                            listitem.SubItems.Add(素材名);
                            int 步数 = 0;
                            // The third column for recordings is a step count taken by ByteCopy
                            // from two bytes at offset 32, not the single byte that other
                            // materials show.
                            步数 = ByteCopy(步数, data, 32, 2);
                            listitem.SubItems.Add(步数.ToString());

                            listitem = 动作层素材1.Items.Add(序号);
                            listitem.SubItems.Add(素材名);
                            listitem.SubItems.Add(步数.ToString());

                            // Blue text sets recording rows apart from ordinary action materials
                            // in 动作层素材1.
                            listitem.ForeColor = System.Drawing.Color.Blue;
                        }
                    }
                }
            }




        }

        /// <summary>
        /// Draws the action-layer background: a vertical divider at the preview width and one
        /// horizontal line per layer, each labelled 时间层 n. The width is built from 动作刻度.Width, so
        /// this should run after Draw刻度 has set the ruler width; whichever of the two runs last
        /// decides 动作层背景.Width.
        /// </summary>
        private Bitmap Draw动作背景()
        {
            //刻度面板自动撑满显示区域
            动作层背景.Left = 0;
            动作层背景.Width = 动作刻度.Width + 动作预览.Width;
            // Room for 30 layers: with a 30 px ruler the panel is 900 px tall.
            动作层背景.Height = (30) * 动作刻度.Height;
            Bitmap bmp = new Bitmap(动作层背景.Width, 动作层背景.Height);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen p = new Pen(Color.Black, 1F);

            Brush grayBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
            Brush blackBrush = new SolidBrush(Color.Black);
            Brush redBrush = new SolidBrush(Color.DarkRed);
            Brush textBrush = blackBrush;

            System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
            sf.Alignment = System.Drawing.StringAlignment.Center;

            //垂直线
            g.DrawLine(p, new Point(动作预览.Width, 0), new Point(动作预览.Width, 动作层背景.Height));

            // Runs 31 times (i = 0 to 30). Labels sit a third of a ruler height below each line,
            // and the label for i = 30 starts below the 30-layer height, outside the bitmap.
            for (int i = 0; i <= 30; i++)
            {
                Rectangle labelRect = new Rectangle(0, i * 动作刻度.Height + 动作刻度.Height / 3, 动作预览.Width, 动作预览.Height);

                g.DrawLine(p, new Point(0, 动作刻度.Top + i * 动作刻度.Height), new Point(动作层背景.Width, 动作刻度.Top + i * 动作刻度.Height));

                g.DrawString("时间层" + (i + 1).ToString(), new Font("宋体", 9), new SolidBrush(Color.Black), labelRect, sf);
            }

            return bmp;
        }

        /// <summary>
        /// Same layout as Draw动作背景 for the effect layers, with labels 节拍层 n and sizes taken from
        /// 效果刻度 and 效果预览.
        /// </summary>
        private Bitmap Draw效果背景()
        {
            //刻度面板自动撑满显示区域
            效果层背景.Left = 0;
            效果层背景.Width = 效果刻度.Width + 效果预览.Width;
            效果层背景.Height = (30) * 效果刻度.Height;
            Bitmap bmp = new Bitmap(效果层背景.Width, 效果层背景.Height);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen p = new Pen(Color.Black, 1F);

            Brush grayBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
            Brush blackBrush = new SolidBrush(Color.Black);
            Brush redBrush = new SolidBrush(Color.DarkRed);
            Brush textBrush = blackBrush;

            System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
            sf.Alignment = System.Drawing.StringAlignment.Center;

            //垂直线
            g.DrawLine(p, new Point(效果预览.Width, 0), new Point(效果预览.Width, 效果层背景.Height));


            int startH = (效果层2.AutoScrollPosition.Y) / 效果刻度.Height;
            int maxlinesH = (效果层2.Height) / 效果刻度.Height + 1;
            if (maxlinesH > 30)
                maxlinesH = 30;

            for (int i = 0; i <= 30; i++)
            {
                Rectangle labelRect = new Rectangle(0, i * 效果刻度.Height + 效果刻度.Height / 3, 效果预览.Width, 效果预览.Height);

                g.DrawLine(p, new Point(0, 效果刻度.Top + i * 效果刻度.Height), new Point(效果层背景.Width, 效果刻度.Top + i * 效果刻度.Height));

                g.DrawString("节拍层" + (i + 1).ToString(), new Font("宋体", 9), new SolidBrush(Color.Black), labelRect, sf);
            }
            return bmp;

        }

        /// <summary>
        /// Effect step ruler, with one tick per step, 4·放大倍率 px apart, labelled every 10 steps up
        /// to 600, on a bitmap as wide as the ruler, 3000·放大倍率.
        /// </summary>
        private Bitmap Draw效果刻度()
        {
            // Width example: at 放大倍率 2 the ruler is 6000 px plus the preview width, and the last
            // tick, step 600, sits at 4800 px past the preview.
            效果刻度.Width = 3000 * 放大倍率 + 效果预览.Width;
            Bitmap bmp = new Bitmap(效果刻度.Width, 60);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen p = new Pen(Color.Black, 1F);

            Brush grayBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
            Brush blackBrush = new SolidBrush(Color.Black);
            Brush redBrush = new SolidBrush(Color.DarkRed);
            Brush textBrush = blackBrush;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
            sf.Alignment = System.Drawing.StringAlignment.Center;


            //字符串绘制
            for (int i = 0; i <= 600; i++)
            {
                // Every tenth step gets a long tick from half height down and a number; the other
                // steps get a quarter-height tick.
                if (i % 10 == 0)
                {
                    g.DrawLine(p, new Point(i * 4 * 放大倍率 + 效果预览.Width, 效果刻度.Height / 2), new Point(i * 4 * 放大倍率 + 效果预览.Width, 效果刻度.Height));
                    // The label's x is shifted left by one pixel per digit, so "100" starts 3 px
                    // left of its tick.
                    g.DrawString(i.ToString(), new Font("宋体", 9), blackBrush, new Point(i * 4 * 放大倍率 - i.ToString().Length + 效果预览.Width, 0));
                }
                else
                {
                    g.DrawLine(p, new Point(i * 4 * 放大倍率 + 效果预览.Width, 3 * 效果刻度.Height / 4), new Point(i * 4 * 放大倍率 + 效果预览.Width, 效果刻度.Height));
                }
                // The unit label is redrawn at the same spot on every pass and is placed by
                // 动作预览.Width, not 效果预览.Width.
                g.DrawString("(步)", new Font("宋体", 9), blackBrush, new Point(4 + 动作预览.Width, 0));
            }
            // Sets the width again to the value already set at the top of the method.
            效果刻度.Width = 3000 * 放大倍率 + 效果预览.Width;
            return bmp;
        }

        /// <summary>
        /// Returns a blank 100×100 image; a new Bitmap starts fully transparent.
        /// </summary>
        private Bitmap Draw清空()
        {
            Bitmap bmp = new Bitmap(100, 100);
            return bmp;
        }

        /// <summary>
        /// Action time ruler. One tick is 4·放大倍率 px and a long tick comes every 10, labelled i/5.
        /// So tick 10 reads 2, each tick is a fifth of a second, and 3600 ticks cover 720 s. The
        /// ruler is sized 16040·放大倍率 wide, past the last tick at 14400·放大倍率, up to 32766 px.
        /// </summary>
        private Bitmap Draw刻度()
        {
            // This width is overwritten two lines below by the zoom-scaled value.
            动作刻度.Width = 16040 + 动作预览.Width;
            // The action background width is kept equal to the ruler so the layers scroll together
            // with the time scale.
            // An X11 window is at most 32767 px wide here and a background image wider than 32766 px
            // is not painted, so from zoom 3 the layers and the ruler end there (544 s at zoom 3,
            // 326 s at zoom 5).
            动作层背景.Width = Math.Min(16040 * 放大倍率 + 动作预览.Width, 32767);
            动作刻度.Width = Math.Min(16040 * 放大倍率 + 动作预览.Width, 32766);
            Bitmap bmp = new Bitmap(动作刻度.Width, 60);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen p = new Pen(Color.Black, 1F);

            Brush grayBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
            Brush blackBrush = new SolidBrush(Color.Black);
            Brush redBrush = new SolidBrush(Color.DarkRed);
            Brush textBrush = blackBrush;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
            sf.Alignment = System.Drawing.StringAlignment.Center;


            //字符串绘制
            for (int i = 0; i <= 3600; i++)
            {
                // Tick positions: at 放大倍率 2, tick 50 sits 400 px past the preview and, being a
                // tenth tick, is labelled 50/5 = 10.
                if (i % 10 == 0)
                {
                    g.DrawLine(p, new Point(i * 4 * 放大倍率 + 动作预览.Width, 动作刻度.Height / 2), new Point(i * 4 * 放大倍率 + 动作预览.Width, 动作刻度.Height));
                    g.DrawString((i / 5).ToString(), new Font("宋体", 9), blackBrush, new Point(i * 4 * 放大倍率 - i.ToString().Length + 动作预览.Width, 0));
                }
                else
                {
                    g.DrawLine(p, new Point(i * 4 * 放大倍率 + 动作预览.Width, 3 * 动作刻度.Height / 4), new Point(i * 4 * 放大倍率 + 动作预览.Width, 动作刻度.Height));
                }
                g.DrawString("(秒)", new Font("宋体", 9), blackBrush, new Point(4 + 动作预览.Width, 0));
            }
            return bmp;
        }

        /// <summary>
        /// Draws the empty motion preview: circles of radius 0 to 100 in steps of 10 around
        /// (120,120), two axes from 20 to 220, and a small arrowhead at the bottom end (120,223).
        /// The outer circle, radius 100, is the distance that 坐标输出 scales to the full 127 range.
        /// </summary>
        private Bitmap Draw模拟()
        {
            Bitmap bmp = new Bitmap(1, 1);
            // While the preview area has no width a 1×1 bitmap is returned, because a bitmap
            // cannot be made with width 0.
            if (模拟区.Width > 0)
            {
                bmp = new Bitmap(模拟区.Width, 模拟区.Height);
                Graphics g = Graphics.FromImage(bmp);
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                Pen p = new Pen(Color.Black, 1F);

                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;


                for (int i = 0; i <= 10; i++)
                {
                    p = new Pen(Color.Black, 1F);

                    Rectangle rect = new Rectangle(120 - 10 * i, 120 - 10 * i, 20 * i, 20 * i);
                    g.DrawEllipse(p, rect);

                }
                // The axes use the last pen from the loop, which is the same black 1 px pen.
                g.DrawLine(p, new Point(20, 120), new Point(220, 120));
                g.DrawLine(p, new Point(120, 20), new Point(120, 220));
                g.DrawLine(p, new Point(117, 220), new Point(123, 220));
                g.DrawLine(p, new Point(117, 220), new Point(120, 223));
                g.DrawLine(p, new Point(120, 223), new Point(123, 220));

            }


            return bmp;
        }

        /// <summary>
        /// Draws the preview grid, overlays the motion chosen in comboBox3 and, as a side effect,
        /// writes the converted coordinates into the text boxes and calls the matching step
        /// generator. qidian is the start point and zhongdian the end point in preview pixels. 占用通道
        /// is set to "2" in every mode.
        /// </summary>
        private Bitmap Draw模拟(Point qidian, Point zhongdian)
        {
            Bitmap bmp = new Bitmap(模拟区.Width, 模拟区.Height);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen p = new Pen(Color.Black, 1F);


            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;


            for (int i = 0; i <= 10; i++)
            {
                p = new Pen(Color.Black, 1F);

                Rectangle rect = new Rectangle(120 - 10 * i, 120 - 10 * i, 20 * i, 20 * i);
                g.DrawEllipse(p, rect);

            }
            g.DrawLine(p, new Point(20, 120), new Point(220, 120));
            g.DrawLine(p, new Point(120, 20), new Point(120, 220));
            g.DrawLine(p, new Point(117, 220), new Point(123, 220));
            g.DrawLine(p, new Point(117, 220), new Point(120, 223));
            g.DrawLine(p, new Point(120, 223), new Point(123, 220));



            // Circle mode: the radius is the distance from the centre to the start point and
            // zhongdian is not used.
            if (comboBox3.Text == "圆周运动")
            {
                p = new Pen(Color.Red, 2F);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                double r = Math.Sqrt((qidian.X - 120) * (qidian.X - 120) + ((qidian.Y - 120) * (qidian.Y - 120)));
                int radius = (int)r;
                Rectangle circle = new Rectangle(120 - radius, 120 - radius, 2 * radius, 2 * radius);
                g.DrawEllipse(p, 120, 120, 2, 2);

                g.DrawEllipse(p, circle);
                // In circle mode the centre converts to (92,127): r = 0 gives Y = 127 and the
                // centre case forces the angle to 180, giving 180/360·184 = 92.
                Point 圆心 = 坐标输出(new Point(120, 120));

                圆心X.Text = 圆心.X.ToString();
                圆心Y.Text = 圆心.Y.ToString();


                // 中心配置 index 0 selects the centred circle generator; any other index selects the
                // offset one.
                if (中心配置.SelectedIndex != 0)
                    生成偏移圆步数(qidian);
                else
                    生成圆步数(qidian);

                占用通道.Text = "2";
            }
            else if (comboBox3.Text == "直线运动")
            {
                p = new Pen(Color.Red, 2F);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.DrawEllipse(p, qidian.X, qidian.Y, 2, 2);
                g.DrawEllipse(p, zhongdian.X, zhongdian.Y, 2, 2);
                g.DrawLine(p, qidian, zhongdian);



                // When 选中素材列表 is 3 the two points are encoded relative to their quadrants before
                // 生成滑步步数 is called; otherwise a plain vertical line is produced.
                if (选中素材列表 == 3)
                {
                    Point t_zhongdian = new Point();

                    int shifted = 0;
                    // The sign of dx·dy (offsets from the centre) groups the quadrants: positive
                    // for upper-left and lower-right, negative for upper-right and lower-left,
                    // zero on an axis.
                    int qidian2center = (qidian.X - 120) * (qidian.Y - 120);
                    int center2zhongdian = (zhongdian.X - 120) * (zhongdian.Y - 120);

                    // Both points are in the same group. 象限相对 is 0, so 坐标输出 uses the signed
                    // distance, and the end point is mirrored through the centre (240 − x, 240 −
                    // y) unless it lies in the very same quadrant as the start.
                    if (qidian2center * center2zhongdian > 0)
                    {
                        象限相对 = 0;
                        t_zhongdian.X = 240 - zhongdian.X;
                        t_zhongdian.Y = 240 - zhongdian.Y;
                        // Example: start (150,150) and end (90,90) are both positive, but
                        // (90−120)·(150−120) = −900, so the mirror (150,150) is kept.
                        if ((zhongdian.X - 120) * (qidian.X - 120) > 0 && (qidian.Y - 120) * (zhongdian.Y - 120) > 0)
                        {
                            t_zhongdian.X = zhongdian.X;
                            t_zhongdian.Y = zhongdian.Y;
                        }
                    }
                    else
                    {


                        // When both points are below the centre, the one to the right of it gets
                        // 175 added to its encoded X after conversion. If both are right, only the
                        // end point is shifted, because shifted is overwritten.
                        if (qidian.Y > 120 && zhongdian.Y > 120)
                        {
                            if (qidian.X > 120)
                                shifted = 1;      //在第二象限
                            if (zhongdian.X > 120)
                                shifted = 2;
                        }
                        象限相对 = 1;
                    }

                    // 象限相对 is already set above, so all three conversions below use the same
                    // distance rule.
                    qidian = 坐标输出(qidian);
                    t_zhongdian = 坐标输出(t_zhongdian);
                    zhongdian = 坐标输出(zhongdian);
                    // For same-group points the end keeps its own distance (Y) but takes the angle
                    // (X) of its mirror, which is 180° away when the end was in the opposite
                    // quadrant: for the end (90,90) above, X becomes that of (150,150), 45° → 23.
                    if (qidian2center * center2zhongdian > 0)
                        zhongdian.X = t_zhongdian.X;
                    if (shifted == 1)
                        qidian.X += 175;
                    if (shifted == 2)
                        zhongdian.X += 175;
                    X1.Text = qidian.X.ToString();
                    Y1.Text = qidian.Y.ToString();
                    X2.Text = zhongdian.X.ToString();
                    Y2.Text = zhongdian.Y.ToString();
                    // ListStep's current item count is passed along with the encoded points.
                    生成滑步步数(qidian, zhongdian, ListStep.Items.Count);

                }
                else
                {
                    象限相对 = 0;
                    // A start on the horizontal centre line is moved 1 px down and the end set 1
                    // px above the line, whatever the end's own Y was. For a start at (120,120)
                    // this gives (120,121), which encodes as X 0 and Y 125.
                    if (qidian.Y == 120)
                    {
                        qidian.Y = 120 + 1;
                        zhongdian.Y = 120 - 1;
                    }

                    qidian = 坐标输出(qidian);
                    zhongdian = 坐标输出(zhongdian);

                    X1.Text = qidian.X.ToString();
                    Y1.Text = qidian.Y.ToString();
                    // Both points share the start's angle, so only the signed distances differ and
                    // the motion runs along one line through the centre.
                    X2.Text = X1.Text;
                    Y2.Text = zhongdian.Y.ToString();
                    生成直线步数(qidian, zhongdian);
                    占用通道.Text = "2";
                }

            }
            else if (comboBox3.Text == "8字运动")
            {
                p = new Pen(Color.Red, 2F);
                p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                // r is the distance between the two points; each dashed circle has diameter r/2
                // and is centred halfway between one point and the preview centre.
                int r = (int)(Math.Sqrt((qidian.X - zhongdian.X) * (qidian.X - zhongdian.X) + (qidian.Y - zhongdian.Y) * (qidian.Y - zhongdian.Y)));
                g.DrawEllipse(p, (qidian.X + 120) / 2 - r / 4, (qidian.Y + 120) / 2 - r / 4, r / 2, r / 2);
                g.DrawEllipse(p, (zhongdian.X + 120) / 2 - r / 4, (zhongdian.Y + 120) / 2 - r / 4, r / 2, r / 2);
                if (中心配置.SelectedIndex != 0)
                    生成偏移八字步数(qidian);
                else
                    生成八字步数(qidian);
                占用通道.Text = "2";
            }
            else    //扇形
            {
                // Any other comboBox3 text is treated as the sector motion; nothing extra is drawn
                // for it.
                生成扇形();
                占用通道.Text = "2";

            }
            return bmp;
        }


        /// <summary>
        /// Draws the relay panel on a bitmap the size of the form: vertical dividers every twelfth
        /// of the grid width, offset by label5's width, and a circle with a name below it for
        /// relays 0 to 7 and 9 to 10. 继电器名 must hold at least 11 names.
        /// </summary>
        private Bitmap DrawGDI()
        {
            Bitmap bmp = new Bitmap(this.Width, this.Height);
            Graphics g = Graphics.FromImage(bmp);
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

            Pen p = new Pen(Color.Black, 2F);

            Brush grayBrush = new SolidBrush(Color.FromArgb(100, 100, 100));
            Brush blackBrush = new SolidBrush(Color.Black);
            Brush redBrush = new SolidBrush(Color.DarkRed);
            Brush textBrush = blackBrush;

            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

            System.Drawing.StringFormat sf = new System.Drawing.StringFormat();
            sf.Alignment = System.Drawing.StringAlignment.Center;

            // The grid width leaves out label5 and half of panel1; for example, a grid width of
            // 960 gives 80 px columns.
            int gridWidth = 继电器.Width - panel1.Width / 2 - label5.Width;
            int gridHeight = 继电器.Height;

            // Draws 14 lines at multiples of 1/12 of the grid width, so the last two fall past the
            // twelfth column.
            for (int i = 0; i < 14; i++)
            {
                g.DrawLine(p, new Point(label5.Width + i * gridWidth / 12, 0), new Point(label5.Width + i * gridWidth / 12, gridHeight));
            }

            for (int i = 0; i < 8; i++)
            {
                p = new Pen(Color.Black, 2F);

                // Relays 0 to 7 get circles of diameter gridWidth/48 (20 px at a 960 px grid),
                // inset 3/96 of the width into their column, at an eighth of the height; the name
                // sits in a box of the same size at half height.
                Rectangle rect = new Rectangle(label5.Width + i * gridWidth / 12 + 3 * gridWidth / 96, gridHeight / 2, gridWidth / 48, gridWidth / 48);

                g.DrawEllipse(p, label5.Width + i * gridWidth / 12 + 3 * gridWidth / 96, gridHeight / 8, gridWidth / 48, gridWidth / 48);
                g.DrawString(继电器名[i], new Font("黑体", 10, FontStyle.Bold), blackBrush, rect, sf);

            }

            // Index 8 is skipped; relays 9 and 10 get larger circles of diameter gridWidth/36 (26
            // px at a 960 px grid).
            for (int i = 9; i < 11; i++)
            {
                p = new Pen(Color.Black, 2F);

                Rectangle rect = new Rectangle(label5.Width + i * gridWidth / 12 + gridWidth / 36, gridHeight / 2, gridWidth / 36, gridWidth / 36);

                g.DrawEllipse(p, label5.Width + i * gridWidth / 12 + gridWidth / 36, gridHeight / 8, gridWidth / 36, gridWidth / 36);
                g.DrawString(继电器名[i], new Font("黑体", 10, FontStyle.Bold), blackBrush, rect, sf);


            }
            return bmp;
        }

        /// <summary>
        /// Converts a preview point into controller coordinates, measured from the preview centre
        /// (120,120). X is the angle: straight down is 0, right is 90, up is 180, left is 270,
        /// scaled to 0..184. For example (170,120) gives angle = 90 and X = 46, and (120,70) gives angle =
        /// 180 and X = 92. For circles, or when 象限相对 is 1, Y = 127 − r/100·127, so r = 50 gives 63
        /// and anything past r = 100 is held at 0. Otherwise the distance is signed: points on or
        /// below the centre line count as negative, so (120,70) gives Y = 190 and (120,170) gives Y
        /// = 63. Results depend on comboBox3 and 象限相对, so set those before calling.
        /// </summary>
        private Point 坐标输出(Point qidian)
        {
            Point zhongdian;
            zhongdian = new Point();

            //动作编码
            double r = Math.Sqrt((qidian.X - 120.0) * (qidian.X - 120.0) + ((qidian.Y - 120.0) * (qidian.Y - 120.0)));
            // The unsigned form ignores which side of the centre the point is on; only distance
            // counts, and 127 means the centre.
            if (comboBox3.Text == "圆周运动" || 象限相对 == 1)
            {
                zhongdian.Y = (int)(127 - r / 100 * 127);
                if (zhongdian.Y < 0)
                    zhongdian.Y = 0;
            }
            else
            {
                // In the signed form Y is not clamped: a point 120 px above the centre gives 127 +
                // 152.4, which is 279, and one 120 px below gives −25.
                if (!(qidian.Y - 120 < 0))
                {
                    r = r * (-1);
                }
                zhongdian.Y = (int)(127 + r / 100 * 127);
            }
            // The image's y axis points down, so subtracting from 90 makes straight down 0° and
            // turns clockwise on screen through right 90°, up 180° and left 270°.
            double angle = Math.Atan2((qidian.Y - 120.0), (qidian.X - 120.0)) * 180 / Math.PI;             //返回值是弧度
            angle = (-angle) + 90;
            // At the centre itself Atan2 gives 0, which would read as 90°; it is forced to 180
            // instead.
            if (qidian.Y == 120 && qidian.X == 120)
                angle = 180;
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            // After the wrap the angle is in [0,360), so X runs from 0 to 183 and is truncated,
            // not rounded.
            zhongdian.X = (int)(angle / 360 * 184);

            return zhongdian;
        }

        /// <summary>
        /// Same encoding as the Point overload but for fractional positions; the centre test
        /// compares the doubles exactly with 120.
        /// </summary>
        private Point 坐标输出(double x, double y)
        {
            Point zhongdian;
            zhongdian = new Point();

            //动作编码
            double r = Math.Sqrt((x - 120.0) * (x - 120.0) + ((y - 120.0) * (y - 120.0)));
            if (comboBox3.Text == "圆周运动" || 象限相对 == 1)
            {
                zhongdian.Y = (int)(127 - r / 100 * 127);
                if (zhongdian.Y < 0)
                    zhongdian.Y = 0;
            }
            else
            {
                if (!(y - 120 < 0))
                {
                    r = r * (-1);
                }
                zhongdian.Y = (int)(127 + r / 100 * 127);
            }
            double angle = Math.Atan2((y - 120.0), (x - 120.0)) * 180 / Math.PI;             //返回值是弧度
            angle = (-angle) + 90;
            if (y == 120 && x == 120)
                angle = 180;
            if (angle < 0)
            {
                angle = 360 + angle;
            }
            zhongdian.X = (int)(angle / 360 * 184);

            return zhongdian;
        }
    }
}
