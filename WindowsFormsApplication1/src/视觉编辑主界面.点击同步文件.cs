/*
 * Turns the blocks on the editor's effect and action tracks into two per-frame byte buffers and
 * stores them in 定点演示文件 and 定点同步演示. In each buffer one frame is fsize bytes, indexed by channel
 * address. For each track, the blocks are sorted into rows and each block's material file is read
 * from the 素材 folder beside 文件路径. The fixture start addresses in that file are matched against the
 * patch table in 配置, and slot values are written into the channels whose patch type code matches
 * the slot's type. A second pass over the blocks that carry the reference channel type multiplies
 * the channels with patch type codes 1 to 4 by per-frame factors taken from the reference values.
 * Along the way, tongbufugai and tongbu collect the addresses written on each track, fugai marks
 * action-track bytes that were set, and 滑步块 and 滑步颜色块 collect effect-track 滑步 blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace WindowsFormsApplication1
{
    public partial class 视觉编辑主界面 : Form
    {
        /// <summary>
        /// Runs four passes in a fixed order: effect-track writes, effect-track scaling,
        /// action-track writes, action-track scaling. Each scaling pass multiplies bytes that its
        /// write pass has already placed in buffer, so it has to follow that pass. The effect
        /// result is copied to 定点演示文件 before buffer is replaced for the action track. buffer,
        /// frameCount and scaledBlocks are reset between the two tracks.
        /// </summary>
        private void 生成点击同步文件()
        {
            // When label27 shows three or fewer characters, the method returns without touching
            // any buffer, list or field.
            if (label27.Text.Length > 3)
            {
                // referenceType is the last index of lTrackBar1.通道名. A block channel whose type code
                // equals it is the reference channel, and its values become the per-frame scale
                // factors in the array factors.
                int referenceType = lTrackBar1.通道名.Length - 1;
                // cycleLength is shared by all the passes. A block that reaches its file read
                // replaces it from that file before its factors array is sized.
                double cycleLength = 0.0;
                // Indexes 0 to 3 map to 60, 120, 150 and 600. Any other index leaves cycleLength at 0.
                // Each block later overwrites cycleLength from byte 32 of its own file.
                if (BPM.SelectedIndex == 0)
                {
                    cycleLength = 60.0;
                }

                if (BPM.SelectedIndex == 1)
                {
                    cycleLength = 120.0;
                }

                if (BPM.SelectedIndex == 2)
                {
                    cycleLength = 150.0;
                }

                if (BPM.SelectedIndex == 3)
                {
                    cycleLength = 600.0;
                }

                int framesPerBeat = (int)(600.0 / cycleLength);
                // buffer starts at one frame and only grows. Array.Resize keeps the frames already
                // written and zero-fills the new ones, so channels that no block touches stay 0.
                byte[] buffer = new byte[fsize];
                // frameCount is the furthest end frame seen so far on this track. buffer is
                // resized only when a block ends beyond it, so a block sorted later but ending
                // earlier never shrinks it.
                int frameCount = 0;
                // tongbufugai is emptied per run and then gains the address of each effect-track
                // channel written, with duplicates kept until the Distinct at the end.
                tongbufugai.Clear();
                List<Control> effectBlocks = new List<Control>();
                // Both 滑步 lists are replaced by new lists on each run, so entries from an earlier
                // run do not remain.
                滑步块 = new List<Control>();
                滑步颜色块 = new List<Control>();

                // First pass over the effect track. Every label is copied into effectBlocks for the write
                // pass. 滑步 blocks whose file byte 47 is zero are also collected here.
                foreach (Control control in 效果层背景.Controls)
                {
                    // Only labels act as blocks. Other child controls of the track are skipped.
                    if (!(control is Label))
                    {
                        continue;
                    }

                    // The copy goes into effectBlocks and 滑步块, while 滑步颜色块 keeps the original control, so
                    // the two lists hold different objects.
                    Label label = 复制控件(control);
                    // Every label, 滑步 ones included, goes to the write pass, and that pass then
                    // skips the 滑步 ones.
                    effectBlocks.Add(label);
                    // Only blocks coloured 滑步颜色 need the byte-47 check.
                    if (!(label.BackColor == 滑步颜色))
                    {
                        continue;
                    }

                    var openFileDialog = new OpenFileDialog();
                    // The path is the folder of 文件路径, then 素材, then the block text with .SOS. The
                    // dialog is not shown, and its FileName only carries the built path.
                    openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + control.Text + ".SOS";
                    byte[] 配置文件 = new byte[1];
                    string materialFile = openFileDialog.FileName;
                    // A block whose material is missing or shorter than 48 bytes is not collected,
                    // and no empty file is made for it.
                    if (!File.Exists(materialFile) || new FileInfo(materialFile).Length < 48) continue;
                    using (var fileStream = new FileStream(materialFile, FileMode.OpenOrCreate, FileAccess.Read))
                    {
                        配置文件 = new byte[fileStream.Length];
                        var bytesRead = fileStream.Read(配置文件, 0, (int)fileStream.Length);
                        fileStream.Close();
                    }

                    // Index 47 is in range because files shorter than 48 bytes were skipped above.
                    if (配置文件[47] == 0)
                    {
                        滑步块.Add(label);
                        滑步颜色块.Add(control);
                    }
                }
                // LINQ ordering is stable, so the second sort is the primary key and the first one
                // breaks ties. 滑步块 ends up by Top descending, then Left descending. For blocks A
                // (Top 0, Left 10), B (Top 20, Left 5) and C (Top 0, Left 30), the order is B, C,
                // A.
                滑步块 = 滑步块.OrderByDescending((Control o) => o.Left).ToList();
                滑步块 = 滑步块.OrderByDescending((Control o) => o.Top).ToList();
                // 滑步颜色块 ends up by Left ascending, then Top descending, so the same three blocks
                // come out as B, A, C. The two lists can therefore hold matching blocks in
                // different positions.
                滑步颜色块 = 滑步颜色块.OrderByDescending((Control o) => o.Top).ToList();
                滑步颜色块 = 滑步颜色块.OrderBy((Control o) => o.Left).ToList();
                // effectBlocks ends up ordered by Top, then Left, so rows are written top to bottom and
                // left to right. Later blocks overwrite earlier ones on shared channels.
                effectBlocks = effectBlocks.OrderBy((Control o) => o.Left).ToList();
                effectBlocks = effectBlocks.OrderBy((Control o) => o.Top).ToList();

                var row = 0;
                // Blocks queued here are read again in the scaling pass after all effect-track
                // writes, because the factors scale bytes that are already in buffer.
                List<Control> scaledBlocks = new List<Control>();
                // An exception inside a block, such as a missing material file or an index past
                // the file's end, is swallowed by the catch. Writes that block already made stay
                // in buffer, and the loop continues with the next block.
                foreach (Label block in effectBlocks)
                {
                    try
                    {
                        // A block with empty text names no material and is skipped.
                        if (block.Text != "")
                        {
                            string extension;
                            // The extension follows the block colour. 滑步颜色 and any unlisted colour
                            // both get .SOS.
                            if (block.BackColor == 动作颜色)
                            {
                                extension = ".SOM";
                            }
                            else if (block.BackColor == 录制颜色)
                            {
                                extension = ".SOR";
                            }
                            else if (block.BackColor == 效果颜色)
                            {
                                extension = ".SOE";
                            }
                            else
                            {
                                extension = ".SOS";
                            }
                            // 滑步 blocks write nothing on the effect track. They were only
                            // collected in the first loop.
                            if (block.BackColor != 滑步颜色)
                            {
                                var openFileDialog = new OpenFileDialog();
                                openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + extension;
                                byte[] 配置文件 = new byte[1];
                                byte[] slotTypes = new byte[16];
                                byte[] addresses = new byte[128];
                                string materialFile = openFileDialog.FileName;
                                // FileMode.Open throws when the file is missing, and the catch
                                // then skips the block.
                                using (var fileStream = new FileStream(materialFile, FileMode.Open, FileAccess.Read))
                                {
                                    配置文件 = new byte[fileStream.Length];
                                    var bytesRead = fileStream.Read(配置文件, 0, (int)fileStream.Length);
                                    fileStream.Close();
                                    // Byte 32 is the cycle length in frames and sizes factors. Byte
                                    // 33 is the number of fixtures the file describes and bounds
                                    // the loop below.
                                    cycleLength = 配置文件[32];
                                    row = 配置文件[34];
                                    // slotTypes holds 16 channel type codes from offset 176. addresses
                                    // holds up to 64 two-byte start addresses from offset 48.
                                    ByteCopy(slotTypes, 0, 配置文件, 176, 16);
                                    ByteCopy(addresses, 0, 配置文件, 48, 128);
                                }

                                row = block.Top / 效果刻度.Height + 1;
                                // The effect track draws 4 pixels per frame, with frame 0 at the
                                // right edge of 效果预览. endFrame is the frame just after the block,
                                // rounded up. A block 40 pixels past that edge and 30 pixels wide
                                // gives ceil(70 / 4.0) = 18.
                                var endFrame = (int)Math.Ceiling((block.Left - this.效果预览.Width + block.Width) / 4.0);
                                if (frameCount < endFrame)
                                {
                                    frameCount = endFrame;
                                    // The new length is frameCount * fsize, one fsize-byte slice
                                    // per frame index.
                                    Array.Resize(ref buffer, frameCount * fsize);
                                }

                                // factors has one entry per frame of the file's cycle. If byte 32
                                // is zero, the array is empty, and frame % 配置文件[32] later divides
                                // by zero, which ends the block through the catch.
                                var factors = new double[(int)cycleLength];
                                for (var i = 0; i < cycleLength; i++)
                                {
                                    factors[i] = 1.0;
                                }

                                // The fixture index also picks the fixture's 16-byte group in the
                                // per-fixture data layout used below.
                                for (var fixture = 0; fixture < 配置文件[33]; fixture++)
                                {
                                    var address = 0;
                                    // address is the start address of this fixture, read as two
                                    // bytes from addresses.
                                    address = ByteCopy(address, addresses, fixture * 2, 2);
                                    // 配置 holds 配置[3] patch records of 64 bytes starting at offset
                                    // 64. Within a record, offset 16 holds the two-byte start
                                    // address, offset 18 the channel count, and offsets 20 onward
                                    // one type code per channel. Patch 2, for example, starts at
                                    // 64 + 128 = 192 and reads its address from 208.
                                    for (var patch = 0; patch < this.配置[3]; patch++)
                                    {
                                        var patchAddress = 0;
                                        patchAddress = ByteCopy(patchAddress,this.配置, 64 + 64 * patch + 16, 2);
                                        // The break below means only the first patch with the same
                                        // start address is used. A fixture whose address matches
                                        // no patch writes nothing.
                                        if (address == patchAddress)
                                        {
                                            // Slots run from 15 down to 0, so when two slots share
                                            // a type code, the lower slot writes last and its
                                            // value stays. If slots 2 and 9 both have type 5, they
                                            // fill the same patch channels and slot 2 wins.
                                            for (int slot = slotTypes.Length - 1; slot >= 0; slot--)
                                            {
                                                // A type code of 0 marks an unused slot.
                                                if (slotTypes[slot] != 0)
                                                {
                                                    // A block using the reference type is queued in
                                                    // scaledBlocks for the scaling pass, once, so it is
                                                    // scaled once.
                                                    if (slotTypes[slot] == referenceType && !scaledBlocks.Contains(block))
                                                    {
                                                        scaledBlocks.Add(block);
                                                    }

                                                    // Every patch channel whose type code equals the
                                                    // slot's type receives the slot's value, so one slot
                                                    // can fill several channels of a fixture.
                                                    for (var channel = 0; channel <this.配置[64 + 64 * patch + 18]; channel++)
                                                    {
                                                        if (slotTypes[slot] == this.配置[64 + 64 * patch + 20 + channel])
                                                        {
                                                            // The address recorded is the fixture start address
                                                            // plus the channel offset, which is the same index
                                                            // used inside each frame of buffer.
                                                            this.tongbufugai.Add(address + channel);
                                                            // The block covers Width / 4 frames with integer
                                                            // division, so a 30-pixel block gives 7 frames.
                                                            for (var frame = 0; frame < block.Width / 4; frame++)
                                                            {
                                                                // Frames wrap over the file's cycle. With byte 32
                                                                // equal to 10, block frame 23 reads source frame 3.
                                                                var sourceFrame = frame % 配置文件[32];
                                                                if (slotTypes[slot] == referenceType)
                                                                {
                                                                    factors[sourceFrame] = 配置文件[1024 + slot + sourceFrame * 16] / 255.0;
                                                                }
                                                                // start is the block's first frame. Integer division
                                                                // drops a partial frame, so a block 42 pixels past
                                                                // 效果预览 starts at frame 10.
                                                                var start = (block.Left - this.效果预览.Width) / 4;
                                                                
                                                                // This first read uses 16 bytes per source frame,
                                                                // shared by the fixtures, after a 1024-byte header.
                                                                // Slot 3 of source frame 2 is byte 1024 + 3 + 32 =
                                                                // 1059.
                                                                buffer[(start + frame) * fsize + address + channel] = 配置文件[1024 + slot + sourceFrame * 16];
                                                                // Blocks of other colours store 1024 bytes per
                                                                // source frame with 16 bytes per fixture, so the
                                                                // value is replaced. Slot 3 of source frame 2 for
                                                                // fixture 1 reads byte 1024 + 3 + 2048 + 16 = 3091.
                                                                if (block.BackColor != 效果颜色)
                                                                {
                                                                    buffer[(start + frame) * fsize + address + channel] = 配置文件[1024 + slot + sourceFrame * 1024 + fixture * 16];
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }
                var scaledChannels = new List<int>();
                // Each queued block's file is read again, and bytes already in buffer on that
                // block's selected channels are multiplied by factors built from its reference
                // slot.
                foreach (Label block in scaledBlocks)
                {
                    // scaledChannels restarts per block, so scaling applies only to that block's own
                    // channels.
                    scaledChannels = new List<int>();
                    // A block with empty text or zero width is left unscaled.
                    if (block.Text != "" && block.Width > 0)
                    {
                        try
                        {
                            string extension;
                            if (block.BackColor == 动作颜色)
                            {
                                extension = ".SOM";
                            }
                            else if (block.BackColor == 录制颜色)
                            {
                                extension = ".SOR";
                            }
                            else if (block.BackColor == 效果颜色)
                            {
                                extension = ".SOE";
                            }
                            else
                            {
                                extension = ".SOS";
                            } var openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + extension;
                            byte[] 配置文件 = new byte[1];
                            byte[] slotTypes = new byte[16];
                            byte[] addresses = new byte[128];
                            string materialFile = openFileDialog.FileName;
                            // A missing file throws here, and the catch skips the block.
                            using (var fileStream = new FileStream(materialFile, FileMode.Open, FileAccess.Read))
                            {
                                配置文件 = new byte[fileStream.Length];
                                var bytesRead = fileStream.Read(配置文件, 0, (int)fileStream.Length);
                                fileStream.Close();
                                cycleLength = 配置文件[32];
                                row = 配置文件[34];
                                ByteCopy(slotTypes, 0, 配置文件, 176, 16);
                                ByteCopy(addresses, 0, 配置文件, 48, 128);
                            }

                            var firstAddress = 0;
                            var channelCount = 0;
                            firstAddress = ByteCopy(firstAddress, 配置文件, 48, 2);
                            channelCount = ByteCopy(channelCount, 配置文件, 34, 2);
                            // A byte 36 above 1 selects the gradient form. 生成渐变文件 is called with
                            // mode 1 for .SOE, 0 for .SOS and 2 otherwise, and cycleLength becomes
                            // the expanded length. For .SOE, bytes 32 = 10, 36 = 2 and 37 = 3 give
                            // (3 + 2) * 10 - 1 = 49. For .SOS, bytes 33 = 4 and 37 = 3 give 11.
                            // Byte 37 is then set to 1 in the in-memory copy only.
                            if (配置文件[36] > 1)
                            {
                                if (extension == ".SOE")
                                {
                                    生成渐变文件(materialFile, 1);
                                    cycleLength = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    配置文件[37] = 1;
                                }
                                else if (extension == ".SOS")
                                {
                                    生成渐变文件(materialFile, 0);
                                    cycleLength = 配置文件[33] * 配置文件[37] - 1;
                                    配置文件[37] = 1;
                                }
                                else
                                {
                                    生成渐变文件(materialFile, 2);
                                    cycleLength = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    配置文件[37] = 1;
                                }
                            }

                            // factors has cycleLength entries: byte 32, or the gradient length
                            // from above. A result of -1, from a zero byte 32 (or a zero byte 33
                            // or 37 for .SOS), makes the allocation throw, and the block is
                            // skipped.
                            var factors = new double[(int)cycleLength];
                            for (var i = 0; i < cycleLength; i++)
                            {
                                factors[i] = 1.0;
                            }

                            for (var fixture = 0; fixture < 配置文件[33]; fixture++)
                            {
                                var address = 0;
                                address = ByteCopy(address, addresses, fixture * 2, 2);
                                for (var patch = 0; patch < this.配置[3]; patch++)
                                {
                                    var patchAddress = 0;
                                    patchAddress = ByteCopy(patchAddress,this.配置, 64 + 64 * patch + 16, 2);
                                    if (address == patchAddress)
                                    {
                                        for (int slot = slotTypes.Length - 1; slot >= 0; slot--)
                                        {
                                            // Only slots with the reference type take part here.
                                            // Other slots keep what the first pass wrote.
                                            if (slotTypes[slot] == referenceType)
                                            {
                                                for (var channel = 0; channel <this.配置[64 + 64 * patch + 18]; channel++)
                                                {
                                                    // The channels to scale are chosen by their patch
                                                    // type code (1 to 4), whatever the slot's type, and
                                                    // only on fixtures that carry a reference slot.
                                                    if (new[] { 1, 2, 3, 4 }.Contains(
                                                            this.配置[64 + 64 * patch + 20 + channel]))
                                                    {
                                                        // Adding per slot can repeat a channel in scaledChannels, and
                                                        // each repeat multiplies that channel again.
                                                        scaledChannels.Add(address + channel);
                                                    }
                                                    // The reference channel itself is rewritten from the
                                                    // file as in the first pass, and
                                                    // factors[sourceFrame] becomes its value over 255. A
                                                    // stored 51 gives 0.2.
                                                    if (slotTypes[slot] == this.配置[64 + 64 * patch + 20 + channel])
                                                    {
                                                        for (var frame = 0; frame < block.Width / 4; frame++)
                                                        {
                                                            var sourceFrame = frame % 配置文件[32];
                                                            if (slotTypes[slot] == referenceType)
                                                            {
                                                                factors[sourceFrame] = 配置文件[1024 + slot + sourceFrame * 16] / 255.0;
                                                            }

                                                            var start = (block.Left - this.效果预览.Width) / 4;
                                                         
                                                            buffer[(start + frame) * fsize + address + channel] = 配置文件[1024 + slot + sourceFrame * 16];
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            // Each channel in scaledChannels is multiplied by the factor for its cycle
                            // position, and the byte cast truncates. For example, 200 × 0.5 gives
                            // 100, and 201 × 0.5 gives 100.
                            var blockStart = (block.Left - this.效果预览.Width) / 4;
                            for (var blockFrame = 0; blockFrame < block.Width / 4; blockFrame++)
                            {
                                var cycleFrame = blockFrame % 配置文件[32];
                                // Factor entries that were not filled above stay 1.0, so those
                                // frames keep their values. The multiply acts on whatever buffer
                                // holds at that point, which can include bytes that a later-sorted
                                // block wrote to the same channel.
                                foreach (var channel in scaledChannels)
                                {
                                    buffer[(blockStart + blockFrame) * fsize + channel] =
                                        (byte)(buffer[(blockStart + blockFrame) * fsize + channel] * factors[cycleFrame]);
                                }
                            }
                        }
                        catch { }
                    }
                }
                // The effect result is copied out before buffer is replaced. 定点演示文件 takes exactly
                // buffer's length, so a longer earlier result is cut.
                Array.Resize(ref 定点演示文件, buffer.Length);
                ByteCopy(定点演示文件, 0, buffer, 0, buffer.Length);

                // tongbu and scaledBlocks are cleared before the action track so they hold only
                // action-track entries.
                tongbu.Clear();
                scaledBlocks.Clear();

                // The action track starts from a fresh 2048-byte buffer. Its first resize sets the
                // length to frameCount * fsize, which can be shorter than 2048.
                buffer = new byte[2048];
                frameCount = 0;
                List<Control> actionBlocks = new List<Control>();
                // Action-track labels are used as they are, not copied, and empty text is not
                // filtered here. Such a block's path ends in the bare extension.
                foreach (Control control in this.动作层背景.Controls)
                {
                    if (control is Label)
                    {
                        actionBlocks.Add(control);
                    }
                }

                actionBlocks = actionBlocks.OrderBy((Control o) => o.Left).ToList();
                actionBlocks = actionBlocks.OrderBy((Control o) => o.Top).ToList();
                
                // As on the effect track, an exception inside a block is swallowed, partial writes
                // stay, and the loop moves on.
                foreach (Label block in actionBlocks)
                {
                    try
                    {
                        string extension;
                        if (block.BackColor == 动作颜色)
                        {
                            extension = ".SOM";
                        }
                        else if (block.BackColor == 录制颜色)
                        {
                            extension = ".SOR";
                        }
                        else if (block.BackColor == 效果颜色)
                        {
                            extension = ".SOE";
                        }
                        else
                        {
                            extension = ".SOS";
                        } var openFileDialog = new OpenFileDialog();
                        openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + extension;
                        byte[] 配置文件 = new byte[1];
                        byte[] slotTypes = new byte[16];
                        byte[] addresses = new byte[128];
                        string materialFile = openFileDialog.FileName;
                        using (var fileStream = new FileStream(materialFile, FileMode.Open, FileAccess.Read))
                        {
                            配置文件 = new byte[fileStream.Length];
                            var bytesRead = fileStream.Read(配置文件, 0, (int)fileStream.Length);
                            fileStream.Close();
                            cycleLength = 配置文件[32];
                            row = 配置文件[34];
                            ByteCopy(slotTypes, 0, 配置文件, 176, 16);
                            ByteCopy(addresses, 0, 配置文件, 48, 128);
                        }

                        // Action-track pixels are divided by 放大倍率 around x = 75, which keeps that
                        // point fixed under zoom. Left 275 and Width 100 at 放大倍率 2 give scaledLeft
                        // 175 and scaledWidth 50, with integer division.
                        var scaledLeft = (block.Left - 75) / 放大倍率 + 75;
                        var scaledWidth = block.Width / 放大倍率;
                        // Recorded blocks copy whole stored frames rather than per-slot values,
                        // and the patch table is not consulted.
                        if (block.BackColor == 录制颜色)
                        {
                            var firstAddress = 0;
                            var channelCount = 0;
                            firstAddress = ByteCopy(firstAddress, 配置文件, 48, 2);
                            channelCount = ByteCopy(channelCount, 配置文件, 34, 2);
                            row = block.Top / this.动作刻度.Height;
                            // The action track uses 2 pixels per frame from the right edge of
                            // 效果预览. With scaledLeft 40 pixels past that edge and scaledWidth 50,
                            // endFrame is ceil(90 / 2.0) = 45.
                            var endFrame = (int)Math.Ceiling((scaledLeft - this.效果预览.Width + scaledWidth) / 2.0);
                            if (frameCount < endFrame)
                            {
                                frameCount = endFrame;
                                Array.Resize(ref buffer, frameCount * fsize);
                                // fugai is resized together with buffer, so both share the same
                                // frame layout.
                                Array.Resize(ref fugai, frameCount * fsize);
                            }

                            // start uses the same 2-pixel frames. Integer division drops a partial
                            // frame.
                            var start = (scaledLeft - this.效果预览.Width) / 2;
                            // ones is filled with 1, so recorded blocks mark each copied channel with
                            // 1 in fugai.
                            var ones = new byte[endFrame * fsize];
                            for (var i = 0; i < endFrame * fsize; i++)
                            {
                                ones[i] = 1;
                            }

                            // For recorded files, the frame count is two bytes from offset 32,
                            // replacing the single byte read above.
                            cycleLength = ByteCopy((int)cycleLength, 配置文件, 32, 2);
                            // With scaledWidth 60 and byte 37 = 3, the loop runs 10 steps of 3
                            // output frames each. A byte 37 of 0 divides by zero, and the block is
                            // skipped through the catch.
                            for (var step = 0; step < scaledWidth / 2 / 配置文件[37]; step++)
                            {
                                // Each recorded frame is repeated byte 37 times, so the loop runs
                                // span / 2 / byte 37 times. The source index wraps at the frame count.
                                for (int sourceFrame = step % (int)cycleLength, repeat = 0; repeat < 配置文件[37]; repeat++)
                                {
                                    // Recorded frames are 512 bytes each. The copy takes channelCount
                                    // bytes (from offset 34), starting at the address stored at
                                    // offset 48.
                                    ByteCopy(buffer, (start + step * 配置文件[37] + repeat) * fsize + firstAddress, 配置文件,
                                        1024 + sourceFrame * 512 + firstAddress, channelCount);
                                    // fugai receives 1s from ones over the same channelCount bytes
                                    // at the same frame position.
                                    ByteCopy(fugai, (start + step * 配置文件[37] + repeat) * fsize + firstAddress, ones,
                                        sourceFrame * fsize + firstAddress, channelCount);
                                }
                            }
                        }
                        else
                        {
                            // Non-recorded action blocks with byte 36 above 1 read their frames
                            // from the field 渐变演示 after 生成渐变文件 is called. The mode argument and
                            // cycleLength follow the rule of the scaling pass, but byte 37 keeps
                            // its file value here.
                            if (配置文件[36] > 1)
                            {
                                if (extension == ".SOE")
                                {
                                    生成渐变文件(materialFile, 1);
                                    cycleLength = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                }
                                else if (extension == ".SOS")
                                {
                                    生成渐变文件(materialFile, 0);
                                    cycleLength = 配置文件[33] * 配置文件[37] - 1;
                                }
                                else
                                {
                                    生成渐变文件(materialFile, 2);
                                    cycleLength = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                }
                            }
                            // A byte 45 above 0 inserts a lead-in before the stored frames. The
                            // data is shifted back by the lead-in length, and each lead-in frame
                            // keeps only the first frame's slots whose type code is 13 or 14, with
                            // other bytes 0.
                            if (配置文件[45] > 0)
                            {
                                int leadIn = 配置文件[45];
                                var leadInFrame = new byte[1024];
                                var savedFrames = new byte[(int)cycleLength * 1024];
                                if (配置文件[36] > 1)
                                {
                                    savedFrames = new byte[渐变演示.Length];
                                    // In the gradient form, the lead-in counts output frames, byte
                                    // 45 times byte 37. Values 2 and 3 give 6 frames, so 6144
                                    // bytes are added to 渐变演示.
                                    leadIn = 配置文件[45] * 配置文件[37];
                                    Array.Resize(ref 渐变演示, 渐变演示.Length + leadIn * 1024);
                                    // The old content of 渐变演示 is saved and then written back
                                    // leadIn * 1024 bytes later. Its original first frames stay in
                                    // front, so the lead-in values can be read from them.
                                    ByteCopy(savedFrames, 0, 渐变演示, 0, savedFrames.Length);
                                    ByteCopy(渐变演示, leadIn * 1024, savedFrames, 0, savedFrames.Length);
                                    for (var fixture = 0; fixture < 配置文件[33]; fixture++)
                                    {
                                        for (var slot = 0; slot < 16; slot++)
                                        {
                                            if (slotTypes[slot] == 13 || slotTypes[slot] == 14)
                                            {
                                                // Frame 0 of 渐变演示 still holds the original first
                                                // frame here, because the shift left those bytes in
                                                // place.
                                                leadInFrame[slot + fixture * 16] = 渐变演示[slot + fixture * 16];
                                            }
                                        }
                                    }

                                    for (var frame = 0; frame < leadIn; frame++)
                                    {
                                        // Frames 0 to leadIn - 1 are overwritten with leadInFrame.
                                        ByteCopy(渐变演示, frame * 1024, leadInFrame, 0, leadInFrame.Length);
                                    }
                                }
                                else
                                {
                                    // Without the gradient, the lead-in is byte 45 stored frames
                                    // after the 1024-byte header. cycleLength is still byte 32
                                    // here, so savedFrames holds the stored cycle.
                                    Array.Resize(ref 配置文件, 配置文件.Length + leadIn * 1024);
                                    ByteCopy(savedFrames, 0, 配置文件, 1024, savedFrames.Length);
                                    // The stored frames move back by leadIn frames. Reads below
                                    // still wrap at byte 32, so the lead-in takes the first leadIn
                                    // positions of that cycle.
                                    ByteCopy(配置文件, 1024 + leadIn * 1024, savedFrames, 0, savedFrames.Length);
                                    for (var fixture = 0; fixture < 配置文件[33]; fixture++)
                                    {
                                        for (var slot = 0; slot < 16; slot++)
                                        {
                                            if (slotTypes[slot] == 13 || slotTypes[slot] == 14)
                                            {
                                                // leadInFrame is taken from the first stored frame,
                                                // which is still in place at offset 1024.
                                                leadInFrame[slot + fixture * 16] = 配置文件[1024 + slot + fixture * 16];
                                            }
                                        }
                                    }

                                    for (var frame = 0; frame < leadIn; frame++)
                                    {
                                        ByteCopy(配置文件, 1024 + frame * 1024, leadInFrame, 0, leadInFrame.Length);
                                    }
                                }
                            }
                            row = block.Top / this.动作刻度.Height;
                            var endFrame = (int)Math.Ceiling((scaledLeft - this.效果预览.Width + scaledWidth) / 2.0);
                            if (frameCount < endFrame)
                            {
                                frameCount = endFrame;
                                Array.Resize(ref buffer, frameCount * fsize);
                                Array.Resize(ref fugai, frameCount * fsize);
                            }

                            var factors = new double[(int)cycleLength];
                            for (var i = 0; i < cycleLength; i++)
                            {
                                factors[i] = 1.0;
                            }

                            for (var fixture = 0; fixture < 配置文件[33]; fixture++)
                            {
                                var address = 0;
                                address = ByteCopy(address, addresses, fixture * 2, 2);
                                for (var patch = 0; patch < this.配置[3]; patch++)
                                {
                                    var patchAddress = 0;
                                    patchAddress = ByteCopy(patchAddress,this.配置, 64 + 64 * patch + 16, 2);
                                    if (address == patchAddress)
                                    {
                                        // As on the effect track, slots run downward, so a lower
                                        // slot wins on a shared channel.
                                        for (int slot = slotTypes.Length - 1; slot >= 0; slot--)
                                        {
                                            if (slotTypes[slot] != 0)
                                            {
                                                for (var channel = 0; channel <this.配置[64 + 64 * patch + 18]; channel++)
                                                {
                                                    // A block using the reference type is queued once
                                                    // in scaledBlocks, so it is scaled once.
                                                    if (slotTypes[slot] == referenceType && !scaledBlocks.Contains(block))
                                                    {
                                                        scaledBlocks.Add(block);
                                                    }
                                                    
                                                    if (slotTypes[slot] == this.配置[64 + 64 * patch + 20 + channel])
                                                    {
                                                        // tongbu records each action-track channel filled by
                                                        // a slot match. Recorded blocks add nothing to it.
                                                        tongbu.Add(address + channel);
                                                        var start = (scaledLeft - this.效果预览.Width) / 2;
                                                        // Gradient data in 渐变演示 has no 1024-byte header and
                                                        // is not held for byte 37 here, so the loop covers
                                                        // the full scaledWidth / 2 frames. Only the 效果, 动作
                                                        // and 滑步 colours write in this branch.
                                                        if (配置文件[36] > 1)
                                                        {
                                                            for (var frame = 0; frame < scaledWidth / 2; frame++)
                                                            {
                                                                if (block.BackColor == 效果颜色)
                                                                {
                                                                    // The wrap length equals cycleLength from the
                                                                    // gradient step. Bytes 32 = 10, 36 = 2 and 37 = 3
                                                                    // give 49, so frame 50 reads source frame 1. Effect
                                                                    // data uses 16 bytes per frame.
                                                                    var sourceFrame = frame % (配置文件[32] * (配置文件[36] + 配置文件[37]) - 1);
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = 渐变演示[slot + sourceFrame * 16] / 255.0;
                                                                    }
                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        渐变演示[slot + sourceFrame * 16];
                                                                    // fugai stores the slot's type code, which is
                                                                    // nonzero here, at each byte written.
                                                                    fugai[(start + frame) * fsize + address + channel] =
                                                                        slotTypes[slot];
                                                                }

                                                                if (block.BackColor == 动作颜色)
                                                                {
                                                                    // Action data uses 1024 bytes per frame with 16
                                                                    // bytes per fixture.
                                                                    var sourceFrame = frame % (配置文件[32] * (配置文件[36] + 配置文件[37]) - 1);
                                                            
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = 渐变演示[slot + sourceFrame * 1024 + fixture * 16] / 255.0;
                                                                    }
                                                                    
                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        渐变演示[slot + sourceFrame * 1024 + fixture * 16];
        
                                                                    fugai[(start + frame) * fsize + address + channel] =
                                                                        slotTypes[slot];
                                                                }

                                                                if (block.BackColor == 滑步颜色)
                                                                {
                                                                    // 滑步 blocks, loaded as .SOS, wrap at byte 33 times
                                                                    // byte 37, minus 1, which matches cycleLength above.
                                                                    // Values 4 and 3 give 11.
                                                                    var sourceFrame = frame % (配置文件[33] * 配置文件[37] - 1);
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = 渐变演示[slot + sourceFrame * 1024 + fixture * 16] / 255.0;
                                                                    }

                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        渐变演示[slot + sourceFrame * 1024 + fixture * 16];
                                                                    fugai[(start + frame) * fsize + address + channel] =
                                                                        slotTypes[slot];
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Without the gradient, the loop stops byte 45
                                                            // frames short of the span, and each source frame is
                                                            // held for byte 37 output frames. With byte 37 = 3
                                                            // and byte 32 = 10, frames 0 to 2 read source frame
                                                            // 0, frames 3 to 5 read source frame 1, and frame 30
                                                            // wraps to 0.
                                                            for (var frame = 0; frame < scaledWidth / 2 - 配置文件[45]; frame++)
                                                            {
                                                                var sourceFrame = frame / 配置文件[37] % 配置文件[32];
                                                                // The per-fixture layout is written first, then
                                                                // replaced by the shared 16-byte layout for
                                                                // effect-coloured blocks.
                                                                buffer[(start + frame) * fsize + address + channel] =
                                                                    配置文件[1024 + slot + sourceFrame * 1024 + fixture * 16];
                                                                if (block.BackColor == 效果颜色)
                                                                {
                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        配置文件[1024 + slot + sourceFrame * 16];
                                                                }

                                                                fugai[(start + frame) * fsize + address + channel] =
                                                                    slotTypes[slot];
                                                                if (slotTypes[slot] == referenceType)
                                                                {
                                                                    factors[sourceFrame] = buffer[(start + frame) * fsize + address + channel] / 255.0;
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch { }
                }

                // The action-track scaling pass runs after all action writes, so it multiplies
                // finished bytes. Channel selection is the same as on the effect track.
                foreach (Label block in scaledBlocks)
                {
                    scaledChannels = new List<int>();
                    if (block.Text != "" && block.Width > 0)
                    {
                        try
                        {
                            string extension;
                            if (block.BackColor == 动作颜色)
                            {
                                extension = ".SOM";
                            }
                            else if (block.BackColor == 录制颜色)
                            {
                                extension = ".SOR";
                            }
                            else if (block.BackColor == 效果颜色)
                            {
                                extension = ".SOE";
                            }
                            else
                            {
                                extension = ".SOS";
                            } var openFileDialog = new OpenFileDialog();
                            openFileDialog.FileName = Path.GetDirectoryName(文件路径) + "\\素材\\" + block.Text + extension;
                            byte[] 配置文件 = new byte[1];
                            byte[] slotTypes = new byte[16];
                            byte[] addresses = new byte[128];
                            string materialFile = openFileDialog.FileName;
                            using (var fileStream = new FileStream(materialFile, FileMode.Open, FileAccess.Read))
                            {
                                配置文件 = new byte[fileStream.Length];
                                var bytesRead = fileStream.Read(配置文件, 0, (int)fileStream.Length);
                                fileStream.Close();
                                cycleLength = 配置文件[32];
                                row = 配置文件[34];
                                ByteCopy(slotTypes, 0, 配置文件, 176, 16);
                                ByteCopy(addresses, 0, 配置文件, 48, 128);
                            }

                            // This is the same zoom mapping as in the write pass, so positions
                            // line up with the frames written there.
                            var scaledLeft = (block.Left - 75) / 放大倍率 + 75;
                            var scaledWidth = block.Width / 放大倍率;
                            var firstAddress = 0;
                            var channelCount = 0;
                            firstAddress = ByteCopy(firstAddress, 配置文件, 48, 2);
                            channelCount = ByteCopy(channelCount, 配置文件, 34, 2);
                            // Here byte 37 is reset to 1 for the gradient form, so the hold below
                            // and in the final loop drops to one frame. No byte-45 lead-in is
                            // applied in this pass.
                            if (配置文件[36] > 1)
                            {
                                if (extension == ".SOE")
                                {
                                    生成渐变文件(materialFile, 1);
                                    cycleLength = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    配置文件[37] = 1;
                                }
                                else if (extension == ".SOS")
                                {
                                    生成渐变文件(materialFile, 0);
                                    cycleLength = 配置文件[33] * 配置文件[37] - 1;
                                    配置文件[37] = 1;
                                }
                                else
                                {
                                    生成渐变文件(materialFile, 2);
                                    cycleLength = (配置文件[37] + 配置文件[36]) * 配置文件[32] - 1;
                                    配置文件[37] = 1;
                                }
                            }

                            var factors = new double[(int)cycleLength];
                            for (var i = 0; i < cycleLength; i++)
                            {
                                factors[i] = 1.0;
                            }

                            for (var fixture = 0; fixture < 配置文件[33]; fixture++)
                            {
                                var address = 0;
                                address = ByteCopy(address, addresses, fixture * 2, 2);
                                for (var patch = 0; patch < this.配置[3]; patch++)
                                {
                                    var patchAddress = 0;
                                    patchAddress = ByteCopy(patchAddress,this.配置, 64 + 64 * patch + 16, 2);
                                    if (address == patchAddress)
                                    {
                                        // Only reference slots are processed, and the channels
                                        // they match are rewritten before the factors are used.
                                        for (int slot = slotTypes.Length - 1; slot >= 0; slot--)
                                        {
                                            if (slotTypes[slot] == referenceType)
                                            {
                                                for (var channel = 0; channel <this.配置[64 + 64 * patch + 18]; channel++)
                                                {
                                                    // Channel selection depends on the patch type code
                                                    // alone, as on the effect track.
                                                    if (new[] { 1, 2, 3, 4 }.Contains(
                                                            this.配置[64 + 64 * patch + 20 + channel]))
                                                    {
                                                        scaledChannels.Add(address + channel);
                                                    }
                                                    if (slotTypes[slot] == this.配置[64 + 64 * patch + 20 + channel])
                                                    {
                                                        // tongbu gains these addresses again, and the
                                                        // Distinct at the end removes the repeats.
                                                        tongbu.Add(address + channel);
                                                        var start = (scaledLeft - this.效果预览.Width) / 2;
                                                        if (配置文件[36] > 1)
                                                        {
                                                            for (var frame = 0; frame < scaledWidth / 2; frame++)
                                                            {
                                                                if (block.BackColor == 效果颜色)
                                                                {
                                                                    // In this pass, all three colours wrap at
                                                                    // cycleLength.
                                                                    var sourceFrame = frame % (int)cycleLength;
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = 渐变演示[slot + sourceFrame * 16] / 255.0;
                                                                    }
                                                                        
                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        渐变演示[slot + sourceFrame * 16];
                                                                    fugai[(start + frame) * fsize + address + channel] =
                                                                        slotTypes[slot];
                                                                }

                                                                if (block.BackColor == 动作颜色)
                                                                {
                                                                    var sourceFrame = frame % (int)cycleLength;
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = 渐变演示[slot + sourceFrame * 1024 + fixture * 16] / 255.0;
                                                                    }
                                                                        
                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        渐变演示[slot + sourceFrame * 1024 + fixture * 16];
                                                                    fugai[(start + frame) * fsize + address + channel] =
                                                                        slotTypes[slot];
                                                                }

                                                                if (block.BackColor == 滑步颜色)
                                                                {
                                                                    var sourceFrame = frame % (int)cycleLength;
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = 渐变演示[slot + sourceFrame * 1024 + fixture * 16] / 255.0;
                                                                    }
                                                                    
                                                                    buffer[(start + frame) * fsize + address + channel] =
                                                                        渐变演示[slot + sourceFrame * 1024 + fixture * 16];
                                                                    fugai[(start + frame) * fsize + address + channel] =
                                                                        slotTypes[slot];
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // Each source frame is written to byte 37
                                                            // consecutive frames. scaledWidth 60 with byte 37 =
                                                            // 3 gives 10 source steps and 30 frames, starting at
                                                            // start with no lead-in offset.
                                                            for (var frame = 0; frame < scaledWidth / 2 / 配置文件[37]; frame++)
                                                            {
                                                                var sourceFrame = frame % 配置文件[32];
                                                                for (var repeat = 0; repeat < 配置文件[37]; repeat++)
                                                                {
                                                                    buffer[(start + frame * 配置文件[37] + repeat) * fsize +
                                                                          address + channel] =
                                                                        配置文件[1024 + slot + sourceFrame * 1024 + fixture * 16];
                                                                    if (block.BackColor == 效果颜色)
                                                                    {
                                                                        buffer[(start + frame * 配置文件[37] + repeat) * fsize +
                                                                              address + channel] =
                                                                            配置文件[1024 + slot + sourceFrame * 16];
                                                                    }

                                                                    fugai[(start + frame * 配置文件[37] + repeat) * fsize +
                                                                          address + channel] = slotTypes[slot];
                                                                    if (slotTypes[slot] == referenceType)
                                                                    {
                                                                        factors[sourceFrame] = buffer[(start + frame * 配置文件[37] + repeat) * fsize +
                                                                              address + channel] / 255.0;

                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                            // The scaled span uses 2 pixels per frame, as the writes above. Each
                            // factor is held for byte 37 frames, as its step is, and wraps at cycleLength
                            // (for gradient blocks byte 37 is 1 here and cycleLength is the fade cycle).
                            var blockStart = (scaledLeft - this.效果预览.Width) / 2;
                            for (var blockFrame = 0; blockFrame < scaledWidth / 2; blockFrame++)
                            {
                                var cycleFrame = blockFrame / 配置文件[37] % (int)cycleLength;
                                foreach (var channel in scaledChannels)
                                {
                                    buffer[(blockStart + blockFrame) * fsize + channel] =
                                        (byte)(buffer[(blockStart + blockFrame) * fsize + channel] * factors[cycleFrame]);
                                }
                            }
                        }
                        catch { }
                    }
                }
                // The action result is copied out at exactly buffer's length.
                Array.Resize(ref 定点同步演示, buffer.Length);
                ByteCopy(定点同步演示, 0, buffer, 0, buffer.Length);

                // Repeated Add calls above leave duplicate addresses, and Distinct keeps one of
                // each.
                tongbufugai = tongbufugai.Distinct().ToList();
                tongbu = tongbu.Distinct().ToList();
            }
        }
    }
}
