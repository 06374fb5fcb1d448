/*
 * Generates effect material files for the fixtures of the selected light group, using template
 * files and palette files. Each boolean argument switches on one pass, and the passes run in a
 * fixed order: 动作, 染色, 调光, 颜色, 图案, 跑马. The template passes read each file in the 自动生成素材 folder
 * whose first three characters name the pass. Each rewrites the file's two-byte fixture address
 * table from offset 48 and its 16-slot channel list at offset 176 using the 配置 byte array, then
 * stamps a four-byte tag and a name and writes the result to the 素材 folder beside 文件路径. The 颜色 and
 * 图案 passes instead pick one .ZDK palette from the 素材 folder beside label27.Text and build fresh
 * 262144-byte buffers: one sequence file holding every entry, plus one file per entry. All passes
 * share the 自动素材 buffer and the dir and di variables, and no material file is saved unless
 * label27.Text is longer than three characters.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {


        /// <summary>
        /// 增加 is read only by the 调光 pass, as extra channel IDs to append. The early return below
        /// runs before any pass, so a missing 自动生成素材 folder also skips the 颜色 and 图案 passes, even
        /// though those passes read palettes from a different folder.
        /// </summary>
        private void 加载自动素材列表(bool 动作,bool 染色,bool 调光,Byte[] 增加,bool 颜色,bool 图案,bool 跑马)
        {
            // The trailing backslash matters: later code builds full paths as dir + file.Name with
            // no separator between them.
            string dir = 根目录 + @"\宏素材\自动生成素材\"; //声明一个目录
            DirectoryInfo di = new DirectoryInfo( 根目录 + @"\宏素材\自动生成素材\"); //声明目录信息
            // Returning here skips every pass at once, including the palette passes that never
            // read this folder.
            if(!di.Exists) { return; }
            // 自动素材 is shared by every pass. Each template file replaces it with a new array sized
            // to that file, and the palette passes reuse it to hold the .ZDK bytes.
            byte[] 自动素材=new byte[0];
            if (动作)
            {
                // Every file in the folder is visited. Only names whose first three characters
                // equal 动作类 are processed; all other files are left untouched by this pass.
                foreach (FileInfo file in di.GetFiles()) //遍历文件
                {
                    // A name of three characters or fewer is skipped. Substring(0, 3) needs at
                    // least three characters, and the later Substring(3, Length - 6) needs a
                    // longer name.
                    if (file.Name.Length>3)
                    {
                        long fileSize = 0;
                        string 素材规则 = file.Name.Substring(0, 3).ToUpper();
                        if (素材规则 == "动作类")
                        {
                            // The dialog is never shown. Only its FileName property is used to
                            // carry the full path of the template into the FileStream below.
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = dir + file.Name;
                            string path = openFileDialog.FileName;

                            //读取文件转为字节数组
                            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                // The buffer is sized to the whole file and filled with a single
                                // Read call. All later offsets (4, 5, 32, 33, 34, 48, 176, 1024
                                // and up) index this array directly, so a template shorter than
                                // those offsets throws IndexOutOfRangeException.
                                自动素材 = new byte[(int)fs.Length];
                                int 读取长度 = fs.Read(自动素材, 0, (int)fs.Length);

                                fileSize = fs.Length;
                                // The stream is closed before the size test so that File.Delete
                                // below can remove the file. An open handle opened with this
                                // FileShare setting would block deletion.
                                fs.Close();
                                // A zero-length template is deleted and nothing is generated from
                                // it. Any exception from the delete is swallowed, so the pass
                                // simply moves on to the next file.
                                if (fileSize == 0)
                                {
                                    try
                                    {
                                        File.Delete(dir + file.Name);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    // With no light group selected, the fixture and channel
                                    // rewrite is skipped. Byte 34 then keeps the value read from
                                    // the template, and the save test below decides on that stored
                                    // value alone.
                                    if (LightGroup.SelectedItems.Count > 0)
                                    {
                                        // The template's own fixture count is read from byte 33
                                        // before the loop below overwrites that byte. The frame
                                        // copy after the filter needs this original count.
                                        int 素材帧数 = 自动素材[33];
                                        int 素材帧转计数 = 0;
                                        //循环取出要输出的灯具电表
                                        int 设置总数 = 配置[3];
                                        if (设置总数 > 126) 设置总数 = 126;
                                        byte[] 复制通道 = new byte[0];
                                        // Selection flags live at 9729 + i + 128 × the index of
                                        // the first selected LightGroup item. For example, group
                                        // row 2 and fixture 5 give 9729 + 5 + 256 = 9990. Only the
                                        // first selected group is ever consulted.
                                        for (int i = 0; i < 设置总数; i++)
                                        {
                                            //判断灯具是否选中
                                            if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                            {
                                                // The control name is reduced to an output number.
                                                // For example, "B 12-xx" loses its spaces to become
                                                // "B12-xx"; its first character "B" is kept as
                                                // 从设备类型; the text before the first '-' is "B12"; and
                                                // stripping non-digits leaves 12. A name with no '-'
                                                // makes Substring throw, and one with no digits
                                                // before it makes int.Parse throw.
                                                string 灯具名 = light[i].Name;
                                                灯具名 = 灯具名.Replace(" ", "");
                                                string 从设备类型 = 灯具名.Substring(0, 1);
                                                灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                                灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                                int 选择输出 = int.Parse(灯具名);
                                                // The prefix letter shifts the number into a higher
                                                // range. B adds 512, C adds 1024 and D adds 1536, so
                                                // "B12-…" gives 524, while any other first letter
                                                // leaves the number unchanged.
                                                if (从设备类型 == "B") 选择输出 += 512;
                                                if (从设备类型 == "C") 选择输出 += 1024;
                                                if (从设备类型 == "D") 选择输出 += 1536;
                                                // The output records are scanned over the uncapped
                                                // 配置[3] count. Record n starts at 64 + n × 64, so
                                                // record 2 occupies bytes 192 to 255.
                                                for (int n = 0; n < 配置[3]; n++)
                                                {
                                                    //读取输出通道
                                                    int 输出通道 = 0;
                                                    // Two bytes are taken from offset 16 inside record
                                                    // n. A record matches when that value plus one
                                                    // equals 选择输出, so the stored value is one lower than
                                                    // the number parsed from the control name.
                                                    输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                                    if (选择输出 == 输出通道 + 1)
                                                    {
                                                        //读取输出通道内容
                                                        byte[] data = new byte[64];
                                                        // The whole 64-byte record is copied out, so the
                                                        // fields can be read with small local offsets
                                                        // instead of record-relative arithmetic on 配置.
                                                        ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                        // data[18] is the channel count, and the channel IDs
                                                        // follow from data[20]. A record with count 3
                                                        // contributes data[20], data[21] and data[22].
                                                        int 通道数 = data[18];
                                                        //将读取的通道ID存入动作类素材内
                                                        int 查询ID = 复制通道.Length;
                                                        // 复制通道 grows by 通道数, and the new IDs are appended
                                                        // after the ones already gathered. Repeats across
                                                        // fixtures are kept, which does not affect the
                                                        // Array.Exists test below.
                                                        Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                        ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                                    }
                                                }
                                                //将电表写入素材
                                                ByteCopy(自动素材, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                                // The address written just above goes to 48 + 2 ×
                                                // 素材帧转计数. It is written before the counter grows, so
                                                // the first fixture lands at bytes 48–49, the second
                                                // at 50–51 and the third at 52–53.
                                                素材帧转计数++;
                                                // Byte 33 is rewritten on every match, so after the
                                                // loop it holds the number of selected fixtures,
                                                // truncated to a byte.
                                                自动素材[33] = (byte)素材帧转计数;
                                                
                                            }

                                        }
                                        // The 16-slot channel list at bytes 176–191 is filtered so
                                        // that only IDs owned by a selected fixture remain. For
                                        // example, with slots [3, 9, 4, 0, …] and 复制通道 {3, 4}: 3
                                        // is kept, 9 is removed so the list becomes [3, 4, 0, …],
                                        // 4 is kept, and the 0 stops the loop with 记录位置 = 2.
                                        int 记录位置 = 0;
                                        while (记录位置 < 16)
                                        {
                                            // A zero slot marks the end of the list, so the loop
                                            // stops at the first unused slot.
                                            if (自动素材[176 + 记录位置] == 0)
                                            {
                                                break;
                                            }
                                            bool 存在;
                                            // Array.Exists compares the slot byte with each
                                            // gathered channel ID. An empty 复制通道, as when no
                                            // selected fixture matched a record, removes every
                                            // slot.
                                            存在 = Array.Exists(复制通道, element => element == 自动素材[176 + 记录位置]);
                                            if (存在)
                                            {
                                                记录位置++;
                                                continue;
                                            }
                                            else
                                            { 
                                                // Removal shifts every later slot one place left.
                                                // 记录位置 does not advance, so the byte that moves into
                                                // this slot is tested on the next iteration.
                                                for (int n = 记录位置; n < 16; n++) {
                                                    自动素材[176 + n] = 自动素材[176 + n + 1];
                                                }
                                                // The last slot is zeroed after a shift. This keeps
                                                // the list zero-terminated, and it guarantees the
                                                // loop reaches a zero even when all 16 slots held
                                                // rejected IDs.
                                                自动素材[191] = 0;
                                                continue;
                                            }
                                        }
                                        // Byte 34 receives the number of channels that survived
                                        // the filter. The save test below uses it, and a count of
                                        // 0 means no file is produced.
                                        自动素材[34] = (byte)记录位置;
                                        // Byte 32 is the step count. Each step owns a 1024-byte
                                        // block starting at 1024, divided into 16-byte slots, one
                                        // per fixture.
                                        for (int 步序 = 0; 步序 < 自动素材[32]; 步序++)
                                        {
                                            byte[] oldCol = new byte[16];
                                            // The last slot the template already had (素材帧数 − 1) is
                                            // taken as the source pattern for the fixtures added
                                            // by this selection.
                                            ByteCopy(oldCol, 0, 自动素材, 1024 + 步序 * 1024 + (素材帧数 - 1) * 16, 16);
                                            // The source slot is copied into every added fixture
                                            // slot. For example, a template built for 2 fixtures
                                            // applied to 5 selected fixtures copies slot 1 into
                                            // slots 2, 3 and 4 of every step. When the selection
                                            // is not larger than the template, nothing is copied.
                                            for (int 灯位 = 素材帧数; 灯位 < 素材帧转计数; 灯位++)
                                            {
                                                ByteCopy(自动素材, (1024 + 步序 * 1024 + 灯位 * 16),oldCol, 0, 16);
                                            }
                                        }
                                    }

                                    // The file is written only if at least one channel remains in
                                    // the list.
                                    if (自动素材[34] > 0)
                                    {
                                        // Bytes 0–3 receive the tag SORM, encoded with the system
                                        // default encoding.
                                        Byte[] b = System.Text.Encoding.Default.GetBytes("SORM");
                                        ByteCopy(自动素材, 0, b, 0, 4);
                                        //此处根据素材库数量判断
                                        int jishu = 动作层素材2.Items.Count + 1;
                                        string tupianji = jishu.ToString();
                                        //这里更换素材保存格式名称
                                        string baocunmingcheng = contextMenuStrip2.Tag.ToString() + file.Name.Substring(3, file.Name.Length-6) + "SOM";
                                        //隐藏文件大小标签后4格
                                        string libiao = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                                        //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                                        Byte[] 命名 = new Byte[26];
                                        // 命名 is still 26 zero bytes at this point. Copying it over
                                        // bytes 5–30 clears the old name, so a shorter new name
                                        // leaves no trailing characters from the template's name.
                                        ByteCopy(自动素材, 5, 命名, 0, 26);
                                        // The saved name drops the template's first three
                                        // characters and its last three, then appends SOM after
                                        // the contextMenuStrip2.Tag prefix. For example, with Tag
                                        // "T", "动作类旋转.xyz" becomes "T旋转.SOM". The embedded name
                                        // removes four more characters, giving "T旋转".
                                        命名 = System.Text.Encoding.Default.GetBytes(libiao);
                                        int 命名长度 = 命名.Length;
                                        // The embedded name is cut to 26 bytes so it stays within
                                        // bytes 5–30. Multibyte characters count by their encoded
                                        // length, not by character count.
                                        if (命名长度 > 26) { 命名长度 = 26; }
                                        ByteCopy(自动素材, 5, 命名, 0, 命名长度);
                                        // This dialog is not shown either. It only holds the
                                        // destination path, which is the 素材 folder under the
                                        // directory of 文件路径.
                                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                                        saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;

                                        // Saving depends on label27.Text being longer than three
                                        // characters. When it is not, the prepared buffer is
                                        // discarded.
                                        if (label27.Text.Length > 3)
                                        {
                                            // The name is added to 素材总表 before byte 4 is set, so
                                            // byte 4 includes this file. The count is cast to a
                                            // byte, so it wraps after 255.
                                            素材总表.Items.Add(baocunmingcheng);
                                            自动素材[4] = (byte)(素材总表.Items.Count);
                                            //创建文件并将缓存写入文件
                                            FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                            // FileMode.Create overwrites any existing file of the
                                            // same name. The whole buffer is written, including
                                            // the template's bytes beyond the rewritten header.
                                            保存流.Write(自动素材, 0, 自动素材.Length);
                                            保存流.Close();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // The dye pass follows the motion pass except for two things: it does not copy extra
            // frame slots, and it tags files SORE and names them .SOE.
            if (染色)
            {
                // This pass uses the 染色类 prefix. Its buffer handling, deletion of empty files,
                // fixture lookup and channel filter match the 动作 pass step for step.
                foreach (FileInfo file in di.GetFiles()) //遍历文件
                {
                    if (file.Name.Length > 3)
                    {
                        long fileSize = 0;
                        string 素材规则 = file.Name.Substring(0, 3).ToUpper();
                        if (素材规则 == "染色类")
                        {
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = dir + file.Name;
                            string path = openFileDialog.FileName;

                            //读取文件转为字节数组
                            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                自动素材 = new byte[(int)fs.Length];
                                int 读取长度 = fs.Read(自动素材, 0, (int)fs.Length);

                                fileSize = fs.Length;
                                fs.Close();
                                if (fileSize == 0)
                                {
                                    try
                                    {
                                        File.Delete(dir + file.Name);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    if (LightGroup.SelectedItems.Count > 0)
                                    {
                                        // Unlike the 动作 pass, the template's original byte 33 is
                                        // not saved first, because this pass copies no frame
                                        // slots.
                                        int 素材帧转计数 = 0;
                                        //循环取出要输出的灯具电表
                                        int 设置总数 = 配置[3];
                                        if (设置总数 > 126) 设置总数 = 126;
                                        byte[] 复制通道 = new byte[0];
                                        for (int i = 0; i < 设置总数; i++)
                                        {
                                            //判断灯具是否选中
                                            if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                            {
                                                string 灯具名 = light[i].Name;
                                                灯具名 = 灯具名.Replace(" ", "");
                                                string 从设备类型 = 灯具名.Substring(0, 1);
                                                灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                                灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                                int 选择输出 = int.Parse(灯具名);
                                                if (从设备类型 == "B") 选择输出 += 512;
                                                if (从设备类型 == "C") 选择输出 += 1024;
                                                if (从设备类型 == "D") 选择输出 += 1536;
                                                for (int n = 0; n < 配置[3]; n++)
                                                {
                                                    //读取输出通道
                                                    int 输出通道 = 0;
                                                    输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                                    if (选择输出 == 输出通道 + 1)
                                                    {
                                                        //读取输出通道内容
                                                        byte[] data = new byte[64];
                                                        ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                        int 通道数 = data[18];
                                                        //将读取的通道ID存入动作类素材内
                                                        int 查询ID = 复制通道.Length;
                                                        Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                        ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                                    }
                                                }
                                                //将电表写入素材
                                                ByteCopy(自动素材, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                                素材帧转计数++;
                                                自动素材[33] = (byte)素材帧转计数;
                                            }

                                        }
                                        int 记录位置 = 0;
                                        while (记录位置 < 16)
                                        {
                                            if (自动素材[176 + 记录位置] == 0)
                                            {
                                                break;
                                            }
                                            bool 存在;
                                            存在 = Array.Exists(复制通道, element => element == 自动素材[176 + 记录位置]);
                                            if (存在)
                                            {
                                                记录位置++;
                                                continue;
                                            }
                                            else
                                            {
                                                for (int n = 记录位置; n < 16; n++)
                                                {
                                                    自动素材[176 + n] = 自动素材[176 + n + 1];
                                                }
                                                自动素材[191] = 0;
                                                continue;
                                            }
                                        }
                                        // As in the 动作 pass, byte 34 ends up holding the number of
                                        // surviving channels. It keeps the template's own value
                                        // when no group is selected.
                                        自动素材[34] = (byte)记录位置;
                                    }

                                    if (自动素材[34] > 0)
                                    {
                                        // Dye files carry the tag SORE, the same tag the 调光, 颜色
                                        // and 图案 outputs use.
                                        Byte[] b = System.Text.Encoding.Default.GetBytes("SORE");
                                        ByteCopy(自动素材, 0, b, 0, 4);
                                        //此处根据素材库数量判断
                                        int jishu = 效果层素材2.Items.Count + 1;
                                        string tupianji = jishu.ToString();
                                        //这里更换素材保存格式名称
                                        string baocunmingcheng = contextMenuStrip2.Tag.ToString() + file.Name.Substring(3, file.Name.Length - 6) + "SOE";
                                        //隐藏文件大小标签后4格
                                        string libiao = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                                        //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                                        Byte[] 命名 = new Byte[26];
                                        // As in the 动作 pass, 26 zero bytes first clear the name
                                        // field. The name derived from baocunmingcheng, with the
                                        // SOE extension dropped, then overwrites it.
                                        ByteCopy(自动素材, 5, 命名, 0, 26);
                                        命名 = System.Text.Encoding.Default.GetBytes(libiao);
                                        int 命名长度 = 命名.Length;
                                        if (命名长度 > 26) { 命名长度 = 26; }
                                        ByteCopy(自动素材, 5, 命名, 0, 命名长度);
                                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                                        saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;

                                        if (label27.Text.Length > 3)
                                        {
                                            // The name is recorded in 素材总表 before its count is
                                            // stamped into byte 4, matching the 动作 and 跑马 passes.
                                            素材总表.Items.Add(baocunmingcheng);
                                            自动素材[4] = (byte)(素材总表.Items.Count);
                                            //创建文件并将缓存写入文件
                                            FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                            保存流.Write(自动素材, 0, 自动素材.Length);
                                            保存流.Close();
                                        }
                                    }
                                }
                            }



                        }
                    }
                }
            }
            // This pass reads 调光类 templates. It filters fixtures and channels the same way as the
            // 染色 pass, then appends the IDs from 增加 to the channel list. Unlike the dye pass, it
            // stamps byte 4 without first adding the name to 素材总表.
            if (调光)
            {
                foreach (FileInfo file in di.GetFiles()) //遍历文件
                {
                    if (file.Name.Length > 3)
                    {
                        long fileSize = 0;
                        string 素材规则 = file.Name.Substring(0, 3).ToUpper();
                        if (素材规则 == "调光类")
                        {
                            OpenFileDialog openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = dir + file.Name;
                            string path = openFileDialog.FileName;

                            //读取文件转为字节数组
                            using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                            {
                                自动素材 = new byte[(int)fs.Length];
                                int 读取长度 = fs.Read(自动素材, 0, (int)fs.Length);

                                fileSize = fs.Length;
                                fs.Close();
                                if (fileSize == 0)
                                {
                                    try
                                    {
                                        File.Delete(dir + file.Name);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                                else
                                {
                                    if (LightGroup.SelectedItems.Count > 0)
                                    {
                                        int 素材帧转计数 = 0;
                                        //循环取出要输出的灯具电表
                                        int 设置总数 = 配置[3];
                                        if (设置总数 > 126) 设置总数 = 126;
                                        byte[] 复制通道 = new byte[0];
                                        for (int i = 0; i < 设置总数; i++)
                                        {
                                            //判断灯具是否选中
                                            if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                            {
                                                string 灯具名 = light[i].Name;
                                                灯具名 = 灯具名.Replace(" ", "");
                                                string 从设备类型 = 灯具名.Substring(0, 1);
                                                灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                                灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                                int 选择输出 = int.Parse(灯具名);
                                                if (从设备类型 == "B") 选择输出 += 512;
                                                if (从设备类型 == "C") 选择输出 += 1024;
                                                if (从设备类型 == "D") 选择输出 += 1536;
                                                for (int n = 0; n < 配置[3]; n++)
                                                {
                                                    //读取输出通道
                                                    int 输出通道 = 0;
                                                    输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                                    if (选择输出 == 输出通道 + 1)
                                                    {
                                                        //读取输出通道内容
                                                        byte[] data = new byte[64];
                                                        ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                        int 通道数 = data[18];
                                                        //将读取的通道ID存入动作类素材内
                                                        int 查询ID = 复制通道.Length;
                                                        Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                        ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                                    }
                                                }
                                                //将电表写入素材
                                                ByteCopy(自动素材, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                                素材帧转计数++;
                                                自动素材[33] = (byte)素材帧转计数;
                                            }

                                        }
                                        int 记录位置 = 0;
                                        while (记录位置 < 16)
                                        {
                                            if (自动素材[176 + 记录位置] == 0)
                                            {
                                                break;
                                            }
                                            bool 存在;
                                            存在 = Array.Exists(复制通道, element => element == 自动素材[176 + 记录位置]);
                                            if (存在)
                                            {
                                                记录位置++;
                                                continue;
                                            }
                                            else
                                            {
                                                for (int n = 记录位置; n < 16; n++)
                                                {
                                                    自动素材[176 + n] = 自动素材[176 + n + 1];
                                                }
                                                自动素材[191] = 0;
                                                continue;
                                            }
                                        }
                                        自动素材[34] = (byte)记录位置;
                                    }
                                    //此处追加新的映射表
                                    if (自动素材[34] > 0)
                                    { 
                                        // 最大通道 is the filtered channel count, and 转移 counts how
                                        // many IDs from 增加 have been appended after it.
                                        int 最大通道 = 自动素材[34];
                                        int 转移 = 0;
                                        bool 重复 = false;
                                        // Each entry of 增加 is shifted up by one before use, so an
                                        // input of 5 becomes channel ID 6. It is appended only if
                                        // it is not already among the first 最大通道 slots.
                                        for (int j = 0; j < 增加.Length; j++)
                                        {
                                            重复 = false;
                                            // The duplicate test covers only the slots that
                                            // survived the filter. IDs appended earlier in this
                                            // loop are not checked, so a value repeated inside 增加
                                            // is appended each time it appears.
                                            for (int n = 0; n < 最大通道; n++)
                                            {
                                                //获取素材内部品都
                                                if (自动素材[176 + n]==(Byte)(增加[j] + 1)) 重复 = true;                                              
                                            }
                                            if (!重复)
                                            {
                                                // For example, with slots [3, 4] and 增加 {2, 5}: 2 +
                                                // 1 = 3 is already present, while 5 + 1 = 6 is
                                                // written to slot 178 and 转移 becomes 1.
                                                自动素材[176 + 最大通道 + 转移] = (Byte)(增加[j] + 1);
                                                for (int 步序 = 0; 步序 < 自动素材[32]; 步序++)
                                                {
                                                    // Every step gets 0xFF for the new channel. Here the
                                                    // position is 1024 + step × 16 + channel position,
                                                    // so steps are 16 bytes apart in this layout, not
                                                    // 1024.
                                                    自动素材[1024 + 步序*16 + 最大通道 + 转移] = 0xFF;
                                                }
                                                转移++;
                                               
                                            }
                                            
                                            
                                        }
                                        // Byte 34 grows by the number of appended IDs. Appends
                                        // start at 176 + 最大通道, so a long 增加 can run past the
                                        // 16-slot list at 191.
                                        自动素材[34] = (byte)(最大通道 + 转移);
                                        Byte[] b = System.Text.Encoding.Default.GetBytes("SORE");
                                        ByteCopy(自动素材, 0, b, 0, 4);
                                        //此处根据素材库数量判断
                                        int jishu = 效果层素材2.Items.Count + 1;
                                        string tupianji = jishu.ToString();
                                        //这里更换素材保存格式名称
                                        string baocunmingcheng = contextMenuStrip2.Tag.ToString() + file.Name.Substring(3, file.Name.Length - 6) + "SOE";
                                        //隐藏文件大小标签后4格
                                        string libiao = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                                        //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                                        Byte[] 命名 = new Byte[26];
                                        ByteCopy(自动素材, 5, 命名, 0, 26);
                                        命名 = System.Text.Encoding.Default.GetBytes(libiao);
                                        int 命名长度 = 命名.Length;
                                        if (命名长度 > 26) { 命名长度 = 26; }
                                        ByteCopy(自动素材, 5, 命名, 0, 命名长度);
                                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                                        saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;

                                        if (label27.Text.Length > 3)
                                        {
                                            // Byte 4 takes the current 素材总表 count. This pass adds
                                            // no name to that list, so the count does not include
                                            // this file.
                                            自动素材[4] = (byte)(素材总表.Items.Count);
                                            //创建文件并将缓存写入文件
                                            FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                            保存流.Write(自动素材, 0, 自动素材.Length);
                                            保存流.Close();
                                        }
                                    }
                                }
                            }



                        }
                    }
                }
            }
            // This pass builds color material from a .ZDK palette instead of from templates. One
            // palette is chosen, then one sequence file holding all its entries and one file per
            // entry are generated.
            if (颜色)
            {
                List<string> 颜色盘list = new List<string>();
                // dir and di are repointed to the 素材 folder beside label27.Text. The 跑马 pass
                // resets both to the template folder because of this reassignment.
                dir = System.IO.Path.GetDirectoryName(label27.Text) + @"\素材\"; //声明一个目录
                di = new DirectoryInfo(dir); //声明目录信息
                foreach (FileInfo file in di.GetFiles()) //遍历文件
                {
                    if (file.Name.Length > 3)
                    {
                        string 扩展名 = file.Name.Substring(file.Name.Length - 3, 3).ToUpper();
                        // The last three characters of the name must be ZDK, compared in upper
                        // case, so zdk also matches.
                        if (扩展名 == "ZDK")
                        {
                            // Only palettes whose names contain _颜色板1 are considered. This also
                            // means the name has at least one '_', which the Substring below
                            // depends on.
                            int 板位置 = file.Name.IndexOf("_颜色板1");
                            if (!(板位置 == -1))
                            {
                                // 前缀 is the text before the first '_'. A palette with an empty
                                // prefix, such as "_颜色板1.ZDK", is always a candidate.
                                string 前缀 = file.Name.Substring(0, file.Name.IndexOf('_'));
                                if(前缀 == "")  颜色盘list.Add(file.Name);
                                if (LightGroup.SelectedItems.Count > 0)
                                {
                                    //循环取出要输出的灯具电表
                                    int 设置总数 = 配置[3];
                                    if (设置总数 > 126) 设置总数 = 126;
                                    for (int i = 0; i < 设置总数; i++)
                                    {
                                        //判断灯具是否选中
                                        if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                        {
                                            string 灯具名 = light[i].Name;
                                            // The fixture code is the four characters after the
                                            // first "--", or the first four characters of the name
                                            // when there is no "--". Fewer than four characters
                                            // there makes Substring throw.
                                            int 代码位置 = 灯具名.IndexOf("--");
                                            if (代码位置 < 0) { 代码位置 = 0; }
                                            else { 代码位置 = 代码位置 + 2; }
                                            灯具名 = 灯具名.Substring(代码位置, 4);
                                            // A prefixed palette becomes a candidate when its
                                            // prefix equals the code of any selected fixture. The
                                            // break adds it once, even if several fixtures share
                                            // that code.
                                            if (前缀 == 灯具名)
                                            {
                                                颜色盘list.Add(file.Name);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (颜色盘list.Count > 0)
                {
                    // The longest name wins. A prefixed palette matching a fixture, such as
                    // "AB12_颜色板1.ZDK", is therefore chosen over the generic "_颜色板1.ZDK".
                    颜色盘list = 颜色盘list.OrderByDescending(o => o.Length).ToList();

                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.FileName = dir + 颜色盘list[0];
                    string path = openFileDialog.FileName;
                    //读取文件转为字节数组
                    using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        自动素材 = new byte[(int)fs.Length];
                        int 读取长度 = fs.Read(自动素材, 0, (int)fs.Length);
                        fs.Close();
                        // Byte 31 of the palette is the entry count. Entry i occupies the 32 bytes
                        // at (i + 1) × 32: its name is in the first 30 bytes and its value is in
                        // the last byte. Entry 0, for example, has its name at 32–61 and its value
                        // at 63.
                        int 颜色数 = 自动素材[31];
                        byte[] 颜色盘总数 = new byte[颜色数];
                        String[] 颜色盘名 = new String[颜色数];
                        for (int i = 0; i < 颜色数; i++)
                        {
                            byte[] guanji = new byte[32];
                        
                                ByteCopy(guanji, 0, 自动素材, (i + 1) * 32, 30);
                                // Zero padding is removed from the name after decoding, so the
                                // name can be placed directly into file names below.
                                颜色盘名[i] = Encoding.Default.GetString(guanji).Replace("\0", "");
                                颜色盘总数[i] = 自动素材[(i + 1) * 32 + 31];
                        }
                        ByteCopy(颜色数, 自动素材, 30, 2);
                        // The output is built in a fresh zeroed buffer, not a template. Every byte
                        // this code does not set stays 0, and the whole buffer is written to disk.
                        byte[] 临时文件 = new byte[262144];
                        string 标识 = "SORE";
                        Byte[] b = System.Text.Encoding.Default.GetBytes(标识);
                        ByteCopy(临时文件, 0, b, 0, 4);
                        //这里更换素材保存格式名称
                        string baocunmingcheng = contextMenuStrip2.Tag.ToString() + "_颜色盘多色.SOE";
                        //隐藏文件大小标签后4格
                        string lujing = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                        //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                        byte[] 命名 = System.Text.Encoding.Default.GetBytes(lujing);
                        // The embedded name is Tag + "_颜色盘多色" with the .SOE extension dropped,
                        // truncated to 26 bytes like the template passes.
                        int 命名长度 = 命名.Length;
                        if (命名长度 > 26) { 命名长度 = 26; }
                        ByteCopy(临时文件, 5, 命名, 0, 命名长度);
                        // Channel slot 0 is preset to ID 5. The filter below keeps it only when a
                        // selected fixture's output record lists channel 5; otherwise byte 34
                        // stays 0 and no file is written.
                        临时文件[176] = 5;                        
                        临时文件[32] = (byte)颜色数;
                        // Byte 32 is the step count. With more than two colors the sequence runs
                        // forward and then back without repeating its ends. For example, 4 colors
                        // give 4 × 2 − 2 = 6 steps, while 1 or 2 colors give 1 or 2 steps.
                        if (颜色数 > 2) 临时文件[32] = (byte)(颜色数*2-2);
                        
                                SaveFileDialog saveFileDialog = new SaveFileDialog();
                                saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;
                                // The fixture and channel logic repeats the template passes, but
                                // it writes into 临时文件. 复制通道 and 素材帧转计数 start empty for each
                                // generated file.
                                if (LightGroup.SelectedItems.Count > 0)
                                {
                                    int 素材帧转计数 = 0;
                                    //循环取出要输出的灯具电表
                                    int 设置总数 = 配置[3];
                                    if (设置总数 > 126) 设置总数 = 126;
                                    byte[] 复制通道 = new byte[0];
                                    for (int i = 0; i < 设置总数; i++)
                                    {
                                        //判断灯具是否选中
                                        if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                        {
                                            string 灯具名 = light[i].Name;
                                            灯具名 = 灯具名.Replace(" ", "");
                                            string 从设备类型 = 灯具名.Substring(0, 1);
                                            灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                            灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                            int 选择输出 = int.Parse(灯具名);
                                            if (从设备类型 == "B") 选择输出 += 512;
                                            if (从设备类型 == "C") 选择输出 += 1024;
                                            if (从设备类型 == "D") 选择输出 += 1536;
                                            for (int n = 0; n < 配置[3]; n++)
                                            {
                                                //读取输出通道
                                                int 输出通道 = 0;
                                                输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                                if (选择输出 == 输出通道 + 1)
                                                {
                                                    //读取输出通道内容
                                                    byte[] data = new byte[64];
                                                    ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                    int 通道数 = data[18];
                                                    //将读取的通道ID存入动作类素材内
                                                    int 查询ID = 复制通道.Length;
                                                    Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                    ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                                }
                                            }
                                            //将电表写入素材
                                            ByteCopy(临时文件, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                            素材帧转计数++;

                                            临时文件[33] = (byte)素材帧转计数;

                                        }

                                    }
                                    // The filter sees only the preset slot, so 记录位置 ends at 1 when
                                    // channel 5 belongs to a selected fixture and at 0 otherwise.
                                    int 记录位置 = 0;
                                    while (记录位置 < 16)
                                    {
                                        if (临时文件[176 + 记录位置] == 0)
                                        {
                                            break;
                                        }
                                        bool 存在;
                                        存在 = Array.Exists(复制通道, element => element == 临时文件[176 + 记录位置]);
                                        if (存在)
                                        {
                                            记录位置++;
                                            continue;
                                        }
                                        else
                                        {
                                            for (int z = 记录位置; z < 16; z++)
                                            {
                                                临时文件[176 + z] = 临时文件[176 + z + 1];
                                            }
                                            临时文件[191] = 0;
                                            continue;
                                        }
                                    }
                                    临时文件[34] = (byte)记录位置;
                                }

                                // This guard also blocks saving when no group is selected, because
                                // a fresh buffer's byte 34 is 0.
                                if (临时文件[34] > 0)
                                {

                                    // Step m stores color m at 1024 + m × 16. The second loop then
                                    // fills steps 颜色数 onward with colors in reverse, from 颜色数 − 2
                                    // down to 1. For 4 colors v0–v3 the steps are v0, v1, v2, v3,
                                    // v2, v1.
                                    for (int m = 0; m < 颜色数; m++) { 临时文件[1024+m * 16]=颜色盘总数[m]; }
                                    for (int m = 0; m < 颜色数 - 2; m++) { 临时文件[1024 + (m+颜色数) * 16] = 颜色盘总数[颜色数 -2- m]; }
                                    if (label27.Text.Length > 3)
                                    {
                                    // Byte 37 is set to 4 only on saved files. Byte 4 gets the
                                    // 素材总表 count without adding this name to the list.
                                    临时文件[37] = 4;
                                    临时文件[4] = (byte)(素材总表.Items.Count);
                                    //创建文件并将缓存写入文件
                                    FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                    保存流.Write(临时文件, 0, 临时文件.Length);
                                    保存流.Close();
                                    }
                                }

                        // One file is generated per palette entry, named Tag + "_颜色盘" + entry name
                        // + "色.SOE". Each is built in its own fresh buffer.
                        for (int 序号 = 0; 序号 < 颜色数; 序号++) {
                            ByteCopy(颜色数, 自动素材, 30, 2);
                             临时文件 = new byte[262144];
                            标识 = "SORE";
                            b = System.Text.Encoding.Default.GetBytes(标识);
                            ByteCopy(临时文件, 0, b, 0, 4);
                            //这里更换素材保存格式名称
                            baocunmingcheng = contextMenuStrip2.Tag.ToString() + "_颜色盘"+ 颜色盘名[序号] + "色.SOE";
                            //隐藏文件大小标签后4格
                            lujing = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                            //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                             命名 = System.Text.Encoding.Default.GetBytes(lujing);
                             命名长度 = 命名.Length;
                            if (命名长度 > 26) { 命名长度 = 26; }
                            ByteCopy(临时文件, 5, 命名, 0, 命名长度);
                            临时文件[176] = 5;
                            // Single-color files always have 4 steps and the same channel 5 preset
                            // as the sequence file.
                            临时文件[32] = 4;

                             saveFileDialog = new SaveFileDialog();
                            saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;
                            // This repeats the fixture lookup and channel 5 filter for each entry
                            // file, so the outcome is the same on every pass through the entry
                            // loop.
                            if (LightGroup.SelectedItems.Count > 0)
                            {
                                int 素材帧转计数 = 0;
                                //循环取出要输出的灯具电表
                                int 设置总数 = 配置[3];
                                if (设置总数 > 126) 设置总数 = 126;
                                byte[] 复制通道 = new byte[0];
                                for (int i = 0; i < 设置总数; i++)
                                {
                                    //判断灯具是否选中
                                    if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                    {
                                        string 灯具名 = light[i].Name;
                                        灯具名 = 灯具名.Replace(" ", "");
                                        string 从设备类型 = 灯具名.Substring(0, 1);
                                        灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                        灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                        int 选择输出 = int.Parse(灯具名);
                                        if (从设备类型 == "B") 选择输出 += 512;
                                        if (从设备类型 == "C") 选择输出 += 1024;
                                        if (从设备类型 == "D") 选择输出 += 1536;
                                        for (int n = 0; n < 配置[3]; n++)
                                        {
                                            //读取输出通道
                                            int 输出通道 = 0;
                                            输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                            if (选择输出 == 输出通道 + 1)
                                            {
                                                //读取输出通道内容
                                                byte[] data = new byte[64];
                                                ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                int 通道数 = data[18];
                                                //将读取的通道ID存入动作类素材内
                                                int 查询ID = 复制通道.Length;
                                                Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                            }
                                        }
                                        //将电表写入素材
                                        ByteCopy(临时文件, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                        素材帧转计数++;

                                        临时文件[33] = (byte)素材帧转计数;

                                    }

                                }
                                int 记录位置 = 0;
                                while (记录位置 < 16)
                                {
                                    if (临时文件[176 + 记录位置] == 0)
                                    {
                                        break;
                                    }
                                    bool 存在;
                                    存在 = Array.Exists(复制通道, element => element == 临时文件[176 + 记录位置]);
                                    if (存在)
                                    {
                                        记录位置++;
                                        continue;
                                    }
                                    else
                                    {
                                        for (int z = 记录位置; z < 16; z++)
                                        {
                                            临时文件[176 + z] = 临时文件[176 + z + 1];
                                        }
                                        临时文件[191] = 0;
                                        continue;
                                    }
                                }
                                临时文件[34] = (byte)记录位置;
                            }

                            if (临时文件[34] > 0)
                            {
                                // All 4 steps carry the same palette value for this entry, at
                                // 1024, 1040, 1056 and 1072.
                                for (int m = 0; m < 4; m++) { 临时文件[1024 + m * 16] = 颜色盘总数[序号]; }
                                if (label27.Text.Length > 3)
                                {
                                    临时文件[37] = 4;
                                    临时文件[4] = (byte)(素材总表.Items.Count);
                                    //创建文件并将缓存写入文件
                                    FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                    保存流.Write(临时文件, 0, 临时文件.Length);
                                    保存流.Close();
                                }
                            }

                        }
                    }
                }
            }
            // This pass follows the 颜色 pass, but for palettes whose names contain _图案板1. Its
            // channel preset is 7 instead of 5, and its outputs are named "_图案板多图.SOE" and "_图案板"
            // + entry name + ".SOE".
            if (图案)
            {
                List<string> 颜色盘list = new List<string>();
                // Like the 颜色 pass, it reads from the 素材 folder beside label27.Text and leaves dir
                // and di pointing there.
                dir = System.IO.Path.GetDirectoryName(label27.Text) + @"\素材\"; //声明一个目录
                di = new DirectoryInfo(dir); //声明目录信息
                foreach (FileInfo file in di.GetFiles()) //遍历文件
                {
                    if (file.Name.Length > 3)
                    {
                        string 扩展名 = file.Name.Substring(file.Name.Length - 3, 3).ToUpper();
                        if (扩展名 == "ZDK")
                        {
                            int 板位置 = file.Name.IndexOf("_图案板1");
                            if (!(板位置 == -1))
                            {
                                // The prefix rule matches the 颜色 pass. An empty prefix is always a
                                // candidate, and any other prefix must equal a selected fixture's
                                // four-character code.
                                string 前缀 = file.Name.Substring(0, file.Name.IndexOf('_'));
                                if (前缀 == "") 颜色盘list.Add(file.Name);
                                if (LightGroup.SelectedItems.Count > 0)
                                {
                                    //循环取出要输出的灯具电表
                                    int 设置总数 = 配置[3];
                                    if (设置总数 > 126) 设置总数 = 126;
                                    for(int i = 0; i < 设置总数; i++)
                                    {
                                        //判断灯具是否选中
                                        if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                        {
                                            string 灯具名 = light[i].Name;
                                            int 代码位置 = 灯具名.IndexOf("--");
                                            if (代码位置 < 0) { 代码位置 = 0; }
                                            else { 代码位置 = 代码位置 + 2; }
                                            灯具名 = 灯具名.Substring(代码位置, 4);
                                            if (前缀 == 灯具名)
                                            {
                                                颜色盘list.Add(file.Name);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                if (颜色盘list.Count > 0)
                {
                    // Sorting by name length picks the most specific matching pattern palette, the
                    // same way the 颜色 pass does.
                    颜色盘list = 颜色盘list.OrderByDescending(o => o.Length).ToList();

                    OpenFileDialog openFileDialog = new OpenFileDialog();
                    openFileDialog.FileName = dir + 颜色盘list[0];
                    string path = openFileDialog.FileName;
                    //读取文件转为字节数组
                    using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        自动素材 = new byte[(int)fs.Length];
                        int 读取长度 = fs.Read(自动素材, 0, (int)fs.Length);
                        fs.Close();
                        // Entries are read with the same 32-byte layout as color palettes: name in
                        // the first 30 bytes, value in the last.
                        int 图案数 = 自动素材[31];
                        byte[] 颜色盘总数 = new byte[图案数];
                        String[] 颜色盘名 = new String[图案数];
                        for (int i = 0; i < 图案数; i++)
                        {
                            byte[] guanji = new byte[32];

                            ByteCopy(guanji, 0, 自动素材, (i + 1) * 32, 30);
                            颜色盘名[i] = Encoding.Default.GetString(guanji).Replace("\0", "");
                            颜色盘总数[i] = 自动素材[(i + 1) * 32 + 31];
                        }
                        ByteCopy(图案数, 自动素材, 30, 2);
                        byte[] 临时文件 = new byte[262144];
                        string 标识 = "SORE";
                        Byte[] b = System.Text.Encoding.Default.GetBytes(标识);
                        ByteCopy(临时文件, 0, b, 0, 4);
                        //这里更换素材保存格式名称
                        string baocunmingcheng = contextMenuStrip2.Tag.ToString() + "_图案板多图.SOE";
                        //隐藏文件大小标签后4格
                        string lujing = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                        //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                        byte[] 命名 = System.Text.Encoding.Default.GetBytes(lujing);
                        int 命名长度 = 命名.Length;
                        if (命名长度 > 26) { 命名长度 = 26; }
                        ByteCopy(临时文件, 5, 命名, 0, 命名长度);
                        // Channel slot 0 is preset to ID 7. A selected fixture must list channel 7
                        // for anything to be saved.
                        临时文件[176] = 7;
                        临时文件[32] = (byte)图案数;
                        // The step count follows the same forward-and-back rule: 3 patterns give 4
                        // steps (p0, p1, p2, p1).
                        if (图案数 > 2) 临时文件[32] = (byte)(图案数 * 2 - 2);

                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;

                        // The fixture and channel loops are the same as in the 颜色 pass, writing
                        // addresses into 临时文件 from offset 48.
                        if (LightGroup.SelectedItems.Count > 0)
                        {
                            int 素材帧转计数 = 0;
                            //循环取出要输出的灯具电表
                            int 设置总数 = 配置[3];
                            if (设置总数 > 126) 设置总数 = 126;
                            byte[] 复制通道 = new byte[0];
                            for (int i = 0; i < 设置总数; i++)
                            {
                                //判断灯具是否选中
                                if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                {
                                    string 灯具名 = light[i].Name;
                                    灯具名 = 灯具名.Replace(" ", "");
                                    string 从设备类型 = 灯具名.Substring(0, 1);
                                    灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                    灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                    int 选择输出 = int.Parse(灯具名);
                                    if (从设备类型 == "B") 选择输出 += 512;
                                    if (从设备类型 == "C") 选择输出 += 1024;
                                    if (从设备类型 == "D") 选择输出 += 1536;
                                    for (int n = 0; n < 配置[3]; n++)
                                    {
                                        //读取输出通道
                                        int 输出通道 = 0;
                                        输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                        if (选择输出 == 输出通道 + 1)
                                        {
                                            //读取输出通道内容
                                            byte[] data = new byte[64];
                                            ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                            int 通道数 = data[18];
                                            //将读取的通道ID存入动作类素材内
                                            int 查询ID = 复制通道.Length;
                                            Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                            ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                        }
                                    }
                                    //将电表写入素材
                                    ByteCopy(临时文件, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                    素材帧转计数++;

                                    临时文件[33] = (byte)素材帧转计数;

                                }

                            }
                            int 记录位置 = 0;
                            while (记录位置 < 16)
                            {
                                if (临时文件[176 + 记录位置] == 0)
                                {
                                    break;
                                }
                                bool 存在;
                                存在 = Array.Exists(复制通道, element => element == 临时文件[176 + 记录位置]);
                                if (存在)
                                {
                                    记录位置++;
                                    continue;
                                }
                                else
                                {
                                    for (int z = 记录位置; z < 16; z++)
                                    {
                                        临时文件[176 + z] = 临时文件[176 + z + 1];
                                    }
                                    临时文件[191] = 0;
                                    continue;
                                }
                            }
                            临时文件[34] = (byte)记录位置;
                        }

                        if (临时文件[34] > 0)
                        {

                            // The forward entries fill steps 0 to 图案数 − 1, and the reversed inner
                            // entries follow, as in the color sequence.
                            for (int m = 0; m < 图案数; m++) { 临时文件[1024 + m * 16] = 颜色盘总数[m]; }
                            for (int m = 0; m < 图案数 - 2; m++) { 临时文件[1024 + (m + 图案数) * 16] = 颜色盘总数[图案数 - 2 - m]; }
                            if (label27.Text.Length > 3)
                            {
                                临时文件[37] = 4;
                                临时文件[4] = (byte)(素材总表.Items.Count);
                                //创建文件并将缓存写入文件
                                FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                保存流.Write(临时文件, 0, 临时文件.Length);
                                保存流.Close();
                            }
                        }

                        // Each pattern entry gets its own 4-step file in a fresh 262144-byte
                        // buffer.
                        for (int 序号 = 0; 序号 < 图案数; 序号++)
                        {
                            ByteCopy(图案数, 自动素材, 30, 2);
                            临时文件 = new byte[262144];
                            标识 = "SORE";
                            b = System.Text.Encoding.Default.GetBytes(标识);
                            ByteCopy(临时文件, 0, b, 0, 4);
                            //这里更换素材保存格式名称
                            baocunmingcheng = contextMenuStrip2.Tag.ToString() + "_图案板" + 颜色盘名[序号] + ".SOE";
                            //隐藏文件大小标签后4格
                            lujing = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                            //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                            命名 = System.Text.Encoding.Default.GetBytes(lujing);
                            命名长度 = 命名.Length;
                            if (命名长度 > 26) { 命名长度 = 26; }
                            ByteCopy(临时文件, 5, 命名, 0, 命名长度);
                            临时文件[176] = 7;
                            // As with single colors, the step count is fixed at 4 and slot 0 holds
                            // channel 7.
                            临时文件[32] = 4;

                            saveFileDialog = new SaveFileDialog();
                            saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;
                            // This repeats the per-file fixture lookup, so each entry file gets
                            // the same address table and channel count as the sequence file.
                            if (LightGroup.SelectedItems.Count > 0)
                            {
                                int 素材帧转计数 = 0;
                                //循环取出要输出的灯具电表
                                int 设置总数 = 配置[3];
                                if (设置总数 > 126) 设置总数 = 126;
                                byte[] 复制通道 = new byte[0];
                                for (int i = 0; i < 设置总数; i++)
                                {
                                    //判断灯具是否选中
                                    if (配置[9729 + i + 128 * LightGroup.SelectedItems[0].Index] == 1)
                                    {
                                        string 灯具名 = light[i].Name;
                                        灯具名 = 灯具名.Replace(" ", "");
                                        string 从设备类型 = 灯具名.Substring(0, 1);
                                        灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                        灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                        int 选择输出 = int.Parse(灯具名);
                                        if (从设备类型 == "B") 选择输出 += 512;
                                        if (从设备类型 == "C") 选择输出 += 1024;
                                        if (从设备类型 == "D") 选择输出 += 1536;
                                        for (int n = 0; n < 配置[3]; n++)
                                        {
                                            //读取输出通道
                                            int 输出通道 = 0;
                                            输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                            if (选择输出 == 输出通道 + 1)
                                            {
                                                //读取输出通道内容
                                                byte[] data = new byte[64];
                                                ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                int 通道数 = data[18];
                                                //将读取的通道ID存入动作类素材内
                                                int 查询ID = 复制通道.Length;
                                                Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                            }
                                        }
                                        //将电表写入素材
                                        ByteCopy(临时文件, 素材帧转计数 * 2 + 48, 选择输出 - 1, 2);
                                        素材帧转计数++;

                                        临时文件[33] = (byte)素材帧转计数;

                                    }

                                }
                                int 记录位置 = 0;
                                while (记录位置 < 16)
                                {
                                    if (临时文件[176 + 记录位置] == 0)
                                    {
                                        break;
                                    }
                                    bool 存在;
                                    存在 = Array.Exists(复制通道, element => element == 临时文件[176 + 记录位置]);
                                    if (存在)
                                    {
                                        记录位置++;
                                        continue;
                                    }
                                    else
                                    {
                                        for (int z = 记录位置; z < 16; z++)
                                        {
                                            临时文件[176 + z] = 临时文件[176 + z + 1];
                                        }
                                        临时文件[191] = 0;
                                        continue;
                                    }
                                }
                                临时文件[34] = (byte)记录位置;
                            }

                            if (临时文件[34] > 0)
                            {
                                // The entry's single value is written to all 4 steps.
                                for (int m = 0; m < 4; m++) { 临时文件[1024 + m * 16] = 颜色盘总数[序号]; }
                                if (label27.Text.Length > 3)
                                {
                                    临时文件[37] = 4;
                                    临时文件[4] = (byte)(素材总表.Items.Count);
                                    //创建文件并将缓存写入文件
                                    FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                    保存流.Write(临时文件, 0, 临时文件.Length);
                                    保存流.Close();
                                }
                            }

                        }
                    }
                }
            } 
            // This pass reads 跑马类 templates. It orders fixtures by position on screen and saves
            // only when the fixture count fits the number found in the file name.
            if (跑马)
            {
            // dir and di are reset because the 颜色 and 图案 passes may have pointed them at the 素材
            // folder.
            di = new DirectoryInfo(根目录 + @"\宏素材\自动生成素材\"); //声明目录信息
            dir = 根目录 + @"\宏素材\自动生成素材\"; //声明一个目录
            foreach (FileInfo file in di.GetFiles()) //遍历文件
            {
                if (file.Name.Length > 3)
                {
                    long fileSize = 0;
                    string 素材规则 = file.Name.Substring(0, 3).ToUpper();
                    if (素材规则 == "跑马类")
                    {
                        // All digits in the file name are joined into 管距. For example, "跑马类8.xyz"
                        // gives 8, but a name with digits in two places joins them into one
                        // number. A name with no digits makes int.Parse throw.
                        string 管距变量 = Regex.Replace(file.Name, "[^\\d]*", "");
                        int 管距 = int.Parse(管距变量);
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.FileName = dir + file.Name;
                        string path = openFileDialog.FileName;

                        //读取文件转为字节数组
                        using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate, FileAccess.Read))
                        {
                            自动素材 = new byte[(int)fs.Length];
                            int 读取长度 = fs.Read(自动素材, 0, (int)fs.Length);

                            fileSize = fs.Length;
                            fs.Close();
                            if (fileSize == 0)
                            {
                                try
                                {
                                    File.Delete(dir + file.Name);
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // The counter is declared outside the selection block so the 管距
                                // test can read it. It stays 0 when no group is selected.
                                int 素材帧转计数 = 0;//管数
                                if (LightGroup.SelectedItems.Count > 0)
                                {
                                    //循环提取要输出的灯具电表
                                    List<Control> lightlist = new List<Control>();
                                        // Selection here comes from 灯具组[i, 0] over 300 fixtures,
                                        // not from the 配置 flag table that the other passes use.
                                        for (int i = 0;i < 300;i++)
                                        {
                                            //判断灯具是否选中
                                            if (灯具组[i,0] == 1)
                                            {
                                            lightlist.Add(light[i]);
                                            }
                                        }
                                    //此处过滤排队
                                    lightlist = lightlist.OrderBy(o => o.Bounds.Y).ToList();
                                    // OrderBy is stable, so sorting by Y first and then by X
                                    // leaves fixtures ordered left to right, with fixtures at the
                                    // same X ordered top to bottom. Addresses are written in this
                                    // order.
                                    lightlist = lightlist.OrderBy(o => o.Bounds.X).ToList();

                                    byte[] 复制通道 = new byte[0];
                                    // Every listed fixture is written, with no 126 cap. Each one
                                    // takes two bytes from offset 48 in sorted order.
                                    for (int i = 0; i < lightlist.Count; i++)
                                            {                                       
                                            string 灯具名 = lightlist[i].Name.Replace(" ", "");
                                            string 从设备类型 = 灯具名.Substring(0, 1);
                                            灯具名 = 灯具名.Substring(0, 灯具名.IndexOf('-'));
                                            灯具名 = Regex.Replace(灯具名, "[^\\d]*", "");
                                            int 选择输出 = int.Parse(灯具名);
                                            if (从设备类型 == "B") 选择输出 += 512;
                                            if (从设备类型 == "C") 选择输出 += 1024;
                                            if (从设备类型 == "D") 选择输出 += 1536;
                                            for (int n = 0; n < 配置[3]; n++)
                                            {
                                                //读取输出通道
                                                int 输出通道 = 0;
                                                输出通道 = ByteCopy(输出通道, 配置, 64 + 16 + n * 64, 2);
                                                if (选择输出 == 输出通道 + 1)
                                                {
                                                    //读取输出通道内容
                                                    byte[] data = new byte[64];
                                                    ByteCopy(data, 0, 配置, 64 + n * 64, 64);

                                                    int 通道数 = data[18];
                                                    //将读取的通道ID存入动作类素材内
                                                    int 查询ID = 复制通道.Length;
                                                    Array.Resize(ref 复制通道, 复制通道.Length + 通道数);
                                                    ByteCopy(复制通道, 查询ID, data, 20, 通道数);
                                                }
                                            }
                                            //将电表写入素材
                                            ByteCopy(自动素材, 48 + 素材帧转计数 * 2, 选择输出 - 1,2);
                                        // After the loop, 素材帧转计数 equals the number of selected
                                        // fixtures, and byte 33 holds it as a byte.
                                        素材帧转计数++;
                                        自动素材[33] = (byte)素材帧转计数;
                                    }
                                    // The channel filter is the same as in the other template
                                    // passes.
                                    int 记录位置 = 0;
                                    while (记录位置 < 16)
                                    {
                                        if (自动素材[176 + 记录位置] == 0)
                                        {
                                            break;
                                        }
                                        bool 存在;
                                        存在 = Array.Exists(复制通道, element => element == 自动素材[176 + 记录位置]);
                                        if (存在)
                                        {
                                            记录位置++;
                                            continue;
                                        }
                                        else
                                        {
                                            for (int i = 记录位置; i < 16; i++)
                                            {
                                                自动素材[176 + i] = 自动素材[176 + i + 1];
                                            }
                                            自动素材[191] = 0;
                                            continue;
                                        }
                                    }
                                    自动素材[34] = (byte)记录位置;
                                }

                                if (自动素材[34] > 0)
                                {
                                    // The file is saved only when 管距 equals the fixture count or
                                    // exceeds it by one. For example, 管距 8 accepts 7 or 8 selected
                                    // fixtures and skips any other count.
                                    if(管距 == 素材帧转计数 || 管距 == 素材帧转计数+1)
                                    {
                                    // 跑马 files carry the tag SORS and are renamed with the SOS
                                    // extension, in the same way 动作 files get SOM.
                                    Byte[] b = System.Text.Encoding.Default.GetBytes("SORS");
                                    ByteCopy(自动素材, 0, b, 0, 4);
                                    //此处根据素材库数量判断
                                    int jishu = 滑步跑马素材2.Items.Count + 1;
                                    string tupianji = jishu.ToString();
                                    //这里更换素材保存格式名称
                                    string baocunmingcheng = contextMenuStrip2.Tag.ToString() +  file.Name.Substring(3, file.Name.Length-6) + "SOS";
                                    //隐藏文件大小标签后4格
                                    string lujing = baocunmingcheng.Substring(0, baocunmingcheng.Length - 4);
                                    //写入素材2缓存的文件名 lujing 传递参数为"",写入素材1的文件名为"1";
                                    byte[] 命名 = new Byte[26];
                                    // The 26-byte name field is cleared before the new name is
                                    // copied in, as in the other template passes.
                                    ByteCopy(自动素材, 5, 命名, 0, 26);
                                    命名 = System.Text.Encoding.Default.GetBytes(lujing);
                                    int 命名长度 = 命名.Length;
                                    if (命名长度 > 26) { 命名长度 = 26; }
                                    ByteCopy(自动素材, 5, 命名, 0, 命名长度);
                                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                                    saveFileDialog.FileName = System.IO.Path.GetDirectoryName(文件路径) + @"\素材\" + baocunmingcheng;


                                    if (label27.Text.Length > 3)
                                        {
                                            // The name is added to 素材总表 before byte 4 takes the
                                            // list count. The file is then written over any
                                            // existing file of the same name.
                                            素材总表.Items.Add(baocunmingcheng);
                                            自动素材[4] = (byte)(素材总表.Items.Count);
                                            //创建文件并将缓存写入文件
                                            FileStream 保存流 = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.Write, FileShare.None);
                                            保存流.Write(自动素材, 0, 自动素材.Length);
                                            保存流.Close();
                                        }
                                    }
                                }
                            }
                        }

                    }
                }
            }
            }

        }

    }
}
