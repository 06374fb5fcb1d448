/*
 * Patches and moves fixed-layout binary material between a preset's 素材 folder and the open
 * project, and reads MP3 length and size through NAudio. The two export handlers list files in
 * <project dir>\<preset folder>\素材\, match each name's prefix before '_' to one of 20 LightGroup
 * slots, write that slot's row of 自动地址分组 into the file's header, and save the result to the 素材
 * folder beside 文件路径. The import handler checks 文件路径, then for slots 0 to 39 cuts each segment out
 * of that file by its page table and appends it to 总工程, chaining the master page table. Progress
 * text reaches 正在生成 and 报幕 through BeginInvoke.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;
using System.Net.Sockets;
using System.Threading;
using System.Timers;
using Microsoft.CSharp;
using System.Management;
using System.Diagnostics.Eventing.Reader;
using NAudio;
using NAudio.Wave;
using System.Security.Cryptography;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Both values are computed once in the constructor and have private setters, so an
        /// instance does not change after construction. Decoding goes through Mp3FileReader with an
        /// NLayer frame decompressor, and the file's size is read separately through FileInfo.
        /// </summary>
        public class Mp3File
        {
            /// <summary>
            /// 1024 cubed is 1,073,741,824, which still fits in an int.
            /// </summary>
            private const int GB = 1024 * 1024 * 1024;
            private const int MB = 1024 * 1024;
            private const int KB = 1024;

            public Mp3File(string fileName)
            {
                // Only the TimeSpan from TotalTime outlives the using block. A file the reader
                // cannot parse throws here, and no instance is created.
                using (WaveStream mp3Reader = new Mp3FileReader(fileName, waveFormat => new NLayerMp3FrameDecompressor(waveFormat)))
                {
                    Duration = mp3Reader.TotalTime;
                    mp3Reader.Dispose();
                }
                FileInfo info = new FileInfo(fileName);
                FileSize = SizeFormat(info.Length);
            }

            public TimeSpan Duration { get; private set; }

            public string FileSize { get; private set; }

            /// <summary>
            /// 格式化文件大小
            /// </summary>
            /// <param name="len">文件长度</param>
            private string SizeFormat(long len)
            {
                // Integer division makes each test true only when len is at least that unit, and
                // the units are checked from largest to smallest. For 1,536 bytes the GB and MB
                // tests give 0 and the KB test gives 1, so the result is 1536 / 1024 = 1.5, shown
                // as "1.5 KB". For 5,242,880 bytes the result is "5 MB".
                if (len / GB >= 1)
                {
                    return Math.Round(len / (float)GB, 2) + " GB";
                }
                else if (len / MB >= 1)
                {
                    return Math.Round(len / (float)MB, 2) + " MB";
                }
                else if (len / KB >= 1)
                {
                    return Math.Round(len / (float)KB, 2) + " KB";
                }
                else
                {
                    // Anything under 1,024 bytes, including an empty file, is shown as "--" rather
                    // than as a byte count.
                    return "--";
                }
            }
        }

        /// <summary>
        /// Uses only the first preset in 预设列表. Each listed file is tested against all 20 LightGroup
        /// slots. A file whose prefix matches several slot names is patched and saved once per
        /// matching slot, each time with that slot's addresses.
        /// </summary>
        private void 灯光导出_Click(object sender, EventArgs e)
        {
            预设 preset = 预设列表.Items[0].Tag as 预设;
            string folderPath = Path.GetDirectoryName(文件路径);
            // Sources come from <folder of 文件路径>\<preset.文件夹.Text>\素材\. The patched copies are
            // written to <folder of 文件路径>\素材\ under the same file name.
            folderPath+= "\\" + preset.文件夹.Text+"\\素材\\";
            DirectoryInfo dir = new DirectoryInfo(folderPath);
            FileInfo[] fileinfo = dir.GetFiles();  //返回目录中所有文件
            string groupName;
            // j counts files, not matches. Its parity picks the trailing mark, so status lines for
            // successive files alternate between having and not having an extra "。".
            int j=0;
            for(int k=0; k< fileinfo.Length; k++)
            {
                j++;
                for (int i = 0; i < 20; i++)
                {

                    groupName= fileinfo[k].Name;
                    // Only a name with a '_' after at least one character counts. "Front_01.bin"
                    // gives group "Front", while "_x.bin" (index 0) and "Front.bin" (index -1) are
                    // skipped.
                    int index = groupName.IndexOf('_');
                    if (index > 0)
                    {
                        groupName=groupName.Substring(0,index);
                        if (preset.LightGroup.Items[i].Text == groupName)
                        {
                            string mark = "";
                            if ((j % 2) == 0)
                                mark = "。";

                            string status = "正在生成" + groupName + " 素材 。。。" + mark;
                            // The status update is queued with BeginInvoke onto 正在生成's thread. It
                            // sets the label, appends the same line to the 报幕 log and scrolls the
                            // log to its end. A 100 ms sleep follows each queued update.
                            正在生成.BeginInvoke(
                                new Action(delegate
                                {
                                    正在生成.Text = status;
                                    报幕.Text = 报幕.Text + status + "\r\n";
                                    报幕.SelectionStart = 报幕.TextLength;
                                    报幕.ScrollToCaret();
                                })); //非主线程委托界面线程的方法
                            Thread.Sleep(100);
                            string ext = fileinfo[k].Name.Substring(fileinfo[k].Name.Length - 3, 3);
                            string file = Path.GetDirectoryName(文件路径) + "\\素材\\"+fileinfo[k].Name;
                            string sourcePath = folderPath + fileinfo[k].Name;
                            OpenFileDialog open = new OpenFileDialog();
                            open.FileName = sourcePath;
                            byte[] material = new byte[1];
                            using (FileStream fs = new FileStream(open.FileName, FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                            {
                                material = new byte[fs.Length];
                                int readCount = fs.Read(material, 0, (int)fs.Length);
                                fs.Close();
                                // An empty file returns from the whole handler, so the remaining
                                // files are not processed and the completion message is not shown.
                                if (material.Length == 0)
                                    return;
                                int addressCount = 0;
                                byte[] blankTable = new byte[128];
                                // With the destination-first argument order this code uses for
                                // ByteCopy, this writes 128 zero bytes into material at offsets 48
                                // to 175, clearing the address area before the new list is
                                // written.
                                ByteCopy(material, 48, blankTable, 0, 128);
                                // Row i of 自动地址分组 holds a count in column 0 and the addresses in
                                // columns 1 onward. With a count of 3, addresses land as 2-byte
                                // values at offsets 48, 50 and 52, and byte 33 becomes 3. The
                                // cleared area holds at most 64 such entries.
                                for (int n = 0; n < preset.自动地址分组[i, 0]; n++)
                                {
                                    int address = preset.自动地址分组[i, n + 1];
                                    ByteCopy(material, 48 + addressCount * 2, address, 2);
                                    addressCount += 1;
                                }
                                // The count is stored as a single byte, so a count above 255 keeps
                                // only its low 8 bits.
                                material[33] = (byte)addressCount;
                            }

                            // A slot with no addresses gives a count of 0, and no file is written.
                            // Otherwise FileMode.Create creates the target or overwrites it.
                            if (material[33] > 0)
                            { 
                                SaveFileDialog save = new SaveFileDialog();
                                save.FileName = file;
                                FileStream saveFile = new FileStream(save.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                saveFile.Write(material, 0, material.Length);
                                saveFile.Close();
                            }
                        }
                    }
                }

            }
            MessageBox.Show("导出完成！");
        }

        /// <summary>
        /// Names the configuration used by the menu export. Removing ".bcd" from "CC.bcd" gives the
        /// folder name "CC".
        /// </summary>
        string 配置文件="CC.bcd";
        /// <summary>
        /// Does the same patching as 灯光导出_Click, with three differences. It first overwrites
        /// preset.文件夹.Text with the name derived from 配置文件, so later exports and imports read that
        /// folder too. An empty file skips only the current slot. No completion message is shown.
        /// </summary>
        private void 导出自动地址ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string folderPath = Path.GetDirectoryName(文件路径);



            预设 preset = 预设列表.Items[0].Tag as 预设;
            preset.文件夹.Text = 配置文件.Replace(".bcd", "");
            folderPath = folderPath + "\\" + preset.文件夹.Text + "\\素材\\";
            DirectoryInfo dir = new DirectoryInfo(folderPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
            string groupName;
            int j = 0;
            for (int k = 0; k < fileinfo.Length; k++)
            {
                j++;
                for (int i = 0; i < 20; i++)
                {

                    groupName = fileinfo[k].Name;
                    int index = groupName.IndexOf('_');
                    if (index > 0)
                    {
                        groupName = groupName.Substring(0, index);
                        if (preset.LightGroup.Items[i].Text == groupName)
                        {
                            string mark = "";
                            if ((j % 2) == 0)
                                mark = "。";

                            string status = "正在生成" + groupName + " 素材 。。。" + mark;
                            正在生成.BeginInvoke(
                                new Action(delegate
                                {
                                    正在生成.Text = status;
                                    报幕.Text = 报幕.Text + status + "\r\n";
                                    报幕.SelectionStart = 报幕.TextLength;
                                    报幕.ScrollToCaret();
                                })); //非主线程委托界面线程的方法
                            Thread.Sleep(100);
                            string ext = fileinfo[k].Name.Substring(fileinfo[k].Name.Length - 3, 3);
                            string file = Path.GetDirectoryName(文件路径) + "\\素材\\" + fileinfo[k].Name;
                            string sourcePath = folderPath + fileinfo[k].Name;
                            OpenFileDialog open = new OpenFileDialog();
                            open.FileName = sourcePath;
                            byte[] material = new byte[1];
                            using (FileStream fs = new FileStream(open.FileName, FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                            {
                                material = new byte[fs.Length];
                                int readCount = fs.Read(material, 0, (int)fs.Length);
                                fs.Close();
                                // continue moves to the next slot of the same file, not to the
                                // next file.
                                if (material.Length == 0)
                                    continue;
                                int addressCount = 0;
                                byte[] blankTable = new byte[128];
                                ByteCopy(material, 48, blankTable, 0, 128);
                                for (int n = 0; n < preset.自动地址分组[i, 0]; n++)
                                {
                                    int address = preset.自动地址分组[i, n + 1];
                                    ByteCopy(material, 48 + addressCount * 2, address, 2);
                                    addressCount += 1;
                                }
                                material[33] = (byte)addressCount;
                            }

                            if (material[33] > 0)
                            {
                                SaveFileDialog save = new SaveFileDialog();
                                save.FileName = file;
                                FileStream saveFile = new FileStream(save.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                saveFile.Write(material, 0, material.Length);
                                saveFile.Close();
                            }
                        }
                    }
                }

            }

        }

        private void 视觉编辑主界面_FormClosed(object sender, FormClosedEventArgs e)
        {
            Parser.Kill();
        }

        /// <summary>
        /// Appends segments of the project at 文件路径 to 总工程. The light slots 0 to 19 and the audio
        /// slots 20 to 39 share one running counter, imported, which picks the next master table
        /// entry. A segment's position in 总工程 therefore depends on how many slots were appended
        /// before it.
        /// </summary>
        private void 导入自动地址ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            string folderPath = Path.GetDirectoryName(文件路径);

            预设 preset = 预设列表.Items[0].Tag as 预设;
            folderPath = folderPath + "\\" + preset.文件夹.Text + "\\素材\\";
            DirectoryInfo dir = new DirectoryInfo(folderPath);
            FileSystemInfo[] fileinfo = dir.GetFileSystemInfos();  //返回目录中所有文件和子目录
            int j = 0;

            byte[] 导入工程 = new byte[1];
            byte[] 添加效果 = new byte[1];
            int startPage = 0, endPage = 0, pageCount = 0, imported = 0;

            #region 导入模板时的包头校验码检查
            // 工程改变 is set before validation, so the project counts as changed even when a check
            // below returns.
            工程改变 = true;
            // The dialog is never shown. OpenFile opens the file named by FileName, which is 文件路径,
            // so the checks below apply to the current project file.
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Filter = 文件筛选;
            dialog.CheckFileExists = true;
            dialog.Title = 视觉编辑主界面.SR.GetString("打开_位图文件");
            dialog.FileName = 文件路径;
            dialog.Multiselect = false;
            using (var file = (FileStream)dialog.OpenFile())
            {
                // The extension test is exact and case-sensitive: "a.bcd" passes and "a.BCD" does
                // not. A name without '.' yields the whole name and fails.
                string check = file.Name.Substring(file.Name.LastIndexOf(".") + 1);
                if (check != "bcd")
                {
                    MessageBox.Show("选择的位图文件非有效", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string path = Path.GetDirectoryName(file.Name);
                // This is a plain substring test on the directory path, so any folder whose path
                // contains the first preset's text passes.
                if(!path.Contains(预设列表.Items[0].Text))
                {
                    MessageBox.Show("请选择当前" + 预设列表.Items[0].Text + "文件夹下的位图文件", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            #endregion


            #region 灯的生成流程
            for (int i = 0; i < 20; i++)
            {
                // Slots named emptyspot have no segment and are skipped. The counter imported only
                // advances for slots that are actually copied.
                if (preset.LightGroup.Items[i].Text == "emptyspot") continue;
                j++;

                string status = "正在生成" + preset.LightGroup.Items[i].Text + " 素材 。。。";
                正在生成.BeginInvoke(
                   new Action(delegate
                   {
                       正在生成.Text = status;
                       报幕.Text = 报幕.Text + status + "\r\n";
                       报幕.SelectionStart = 报幕.TextLength;
                       报幕.ScrollToCaret();
                   })); //非主线程委托界面线程的方法
                Thread.Sleep(100);

                // The whole project file is read again for every slot. A zero-length file skips
                // the slot without changing imported.
                using (FileStream fs = new FileStream(文件路径, FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                {
                    导入工程 = new byte[fs.Length];
                    int readCount = fs.Read(导入工程, 0, (int)fs.Length);
                    fs.Close();
                    if (导入工程.Length == 0)
                        continue;
                }
                // Segment table entry i holds the starting block of segment i and entry i+1 holds
                // where the next segment starts, so pageCount is the count of 4096-byte blocks. For
                // example, entries 10 and 14 give blocks 10 to 13, which is 16384 bytes starting
                // at byte 40960.
                startPage = ByteCopy(startPage, 导入工程, 24578 + i * 2, 2);
                // Slot 19 reads entry 20 as its end, which is the same entry slot 20 in the audio
                // loop reads as its start.
                endPage = ByteCopy(endPage, 导入工程, 24578 + (i + 1) * 2, 2);
                pageCount = endPage - startPage;

                Array.Resize(ref 添加效果, pageCount * 4096);
                // The segment is copied from the imported project at block offset startPage * 4096. A
                // negative pageCount, or an endPage past the end of the file, will fail here or in the resize
                // above.
                ByteCopy(添加效果, 0, 导入工程, startPage * 4096, pageCount * 4096);
                byte[] nameBytes = new byte[28];
                // The segment holds the effect name as 26 bytes at offsets 6 to 31. The 28-byte
                // buffer leaves two trailing zeros.
                ByteCopy(nameBytes, 0, 添加效果, 6, 26);
                string effectName = System.Text.Encoding.Default.GetString(nameBytes);
                effectName = effectName.Replace("\0", "");
                // The name is decoded with the system default encoding, stripped of '\0',
                // re-encoded and written back at offset 6. Only nameBytes.Length bytes are
                // written, so bytes after the cleaned name keep their previous values.
                nameBytes = System.Text.Encoding.Default.GetBytes(effectName);
                ByteCopy(添加效果, 6, nameBytes, 0, nameBytes.Length);

                ////////////////////////////////////////////////////////自动地址分组
                startPage = ByteCopy(startPage, this.总工程, 24576 + (imported + 2) * 2, 2);
                // The master table entry imported+3 is set to startPage + pageCount, which chains segment imported+1 to
                // start right after the one appended now. This step and imported++ must stay in this
                // order, or the table entries will point at the wrong blocks.
                ByteCopy(this.总工程, 24576 + (imported + 3) * 2, startPage + pageCount, 2);
                // The master project grows by exactly pageCount blocks, and the copy below lands at startPage *
                // 4096. This assumes startPage matches the old end of the master project.
                Array.Resize(ref this.总工程, this.总工程.Length + pageCount * 4096);
                // The segment is placed at startPage * 4096 in the enlarged 总工程. With startPage 25
                // and pageCount 2, bytes 102400 to 110591 are written, and entry imported+3 became
                // 27.
                ByteCopy(this.总工程, startPage * 4096, 添加效果, 0, pageCount * 4096);
                imported++;

                /////////////////////////////////////////////////////////////自动地址分组
                正在生成.BeginInvoke(
                              new Action(delegate
                              {
                                  // effectName is declared inside the loop, so each queued
                                  // delegate shows its own slot's name. The delegate writes column
                                  // 1 of the last row of 非音频列表, which needs at least one row with
                                  // two subitems.
                                  非音频列表.Items[this.非音频列表.Items.Count-1].SubItems[1].Text = effectName ;
                                  string effectStatus = "正在生成" + effectName +" 效果 。。。";
                                  正在生成.Text = effectStatus;
                                  报幕.Text = 报幕.Text + effectStatus + "\r\n";
                                  报幕.SelectionStart = 报幕.TextLength;
                                  报幕.ScrollToCaret();
                              })); //非主线程委托界面线程的方法
                Thread.Sleep(100);
                工程改变 = true;
                // Bytes 60 and 61 form a little-endian 16-bit count that is multiplied by 2592;
                // bytes 10 and 1 give 266 * 2592 = 689,472. The view range 起点..终点 is reset to the
                // whole length after every appended slot, so the last slot's file sets the final
                // value.
                this.总帧数 = (导入工程[60] + 导入工程[61] * 256) * 2592;
                this.长度 = 总帧数;
                this.起点 = 0; this.终点 = 总帧数;
            }
            #endregion
            #region  音频的导入流程
            for (int i = 20; i < 40; i++)
            {
                if (preset.LightGroup.Items[i].Text == "emptyspot") continue;
                j++;
                
                string status = "正在生成" + preset.LightGroup.Items[i].Text + " 素材 。。。";
                正在生成.BeginInvoke(
                   new Action(delegate
                   {
                       正在生成.Text = status;
                       报幕.Text = 报幕.Text + status + "\r\n";
                       报幕.SelectionStart = 报幕.TextLength;
                       报幕.ScrollToCaret();
                   })); //非主线程委托界面线程的方法
                Thread.Sleep(100);
                
                // GetOpenInfo runs before each audio slot reads 文件路径.
                GetOpenInfo();
                using (FileStream fs = new FileStream(文件路径, FileMode.OpenOrCreate, System.IO.FileAccess.Read))
                {
                    导入工程 = new byte[fs.Length];
                    int readCount = fs.Read(导入工程, 0, (int)fs.Length);
                    fs.Close();
                    if (导入工程.Length == 0)
                        continue;
                }
                // A slot passes only when byte 5 of the file equals 215. Otherwise it is skipped,
                // and 总工程 and imported stay unchanged.
                if (导入工程[5] != 215)   //非音频文件
                { 
                  continue;   
                }
                // Slots 20 to 39 read the same segment table as the light loop, shifted by 20
                // entries. The master chain index imported carries on from where the light loop stopped.
                startPage = ByteCopy(startPage, 导入工程, 24578 + i * 2, 2);
                endPage = ByteCopy(endPage, 导入工程, 24578 + (i + 1) * 2, 2);
                pageCount = endPage - startPage;

                Array.Resize(ref 添加效果, pageCount * 4096);
                ByteCopy(添加效果, 0, 导入工程, startPage * 4096, pageCount * 4096);
                byte[] nameBytes = new byte[28];
                ByteCopy(nameBytes, 0, 添加效果, 6, 26);
                string effectName = System.Text.Encoding.Default.GetString(nameBytes);
                effectName = effectName.Replace("\0", "");
                nameBytes = System.Text.Encoding.Default.GetBytes(effectName);
                ByteCopy(添加效果, 6, nameBytes, 0, nameBytes.Length);

                ////////////////////////////////////////////////////////自动地址分组
                startPage = ByteCopy(startPage, this.总工程, 24576 + (imported + 2) * 2, 2);
                ByteCopy(this.总工程, 24576 + (imported + 3) * 2, startPage + pageCount, 2);
                Array.Resize(ref this.总工程, this.总工程.Length + pageCount * 4096);
                ByteCopy(this.总工程, startPage * 4096, 添加效果, 0, pageCount * 4096);
                imported++;

                /////////////////////////////////////////////////////////////自动地址分组
                正在生成.BeginInvoke(
                              new Action(delegate
                              {
                                  string effectStatus = "正在生成" + effectName + " 效果 。。。";
                                  正在生成.Text = effectStatus;
                                  报幕.Text = 报幕.Text + effectStatus + "\r\n";
                                  报幕.SelectionStart = 报幕.TextLength;
                                  报幕.ScrollToCaret();
                                  非音频列表.Items[this.非音频列表.Items.Count - 1].SubItems[1].Text = effectName;
                              })); //非主线程委托界面线程的方法
                Thread.Sleep(200);
                工程改变 = true;
                this.总帧数 = (导入工程[60] + 导入工程[61] * 256) * 2592;
                this.长度 = 总帧数;
                this.起点 = 0; this.终点 = 总帧数;
            }
            #endregion
            // Shown after both loops finish. A failed check above returns before this point.
            MessageBox.Show("导入完成！");
        }
    }
}
