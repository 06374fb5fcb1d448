/*
 * Drives the editor's music strip. It loads an MP3 from the project's music folder, draws its
 * samples on a bitmap shown in waveDisplay, finds beats from frame energy and marks them on the
 * same bitmap. 加载音乐 calls LoadAudio first, because LoadAudio sets reader and mp3File; a
 * thread-pool task then runs DrawSpectrogram, AnalyzeMP3File and DrawResults in that order, and
 * they share bytes, readersamples, audioSamples, beatPositions and resultBitmap. Mouse handlers on
 * the strip move the playhead lines, set the playback fraction and fill DMX512 from the frame of
 * 定点同步演示 under the playhead, masked by fugai. Other handlers keep the scroll of 音乐区 and 动作层2
 * together, append effects from an .ivd file to 总工程, and set channel ranges of DMX512 to 0 or 255.
 */
using NAudio.Dsp;
using NAudio.Wave;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using NAudio;
using System.Linq;
using System.Threading.Tasks;
using System.Text;
using System.IO;
using System.Threading;
using WMPLib;
using System.Media;
using System.Management;
using System.Drawing.Imaging;
using System.Data;
using System.Runtime.CompilerServices;
using Microsoft.Win32;

namespace WindowsFormsApplication1
{
    using NAudio.Wave;
    using System;
    using System.CodeDom.Compiler;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Design;
    using System.IO;
    using System.Text;
    using System.Windows.Forms;
    using WMPLib;

    partial class 视觉编辑主界面
    {
        /// <summary>
        /// Dragging the playhead clears DMX512, as 动作刻度_MouseUp does, then pushes the values of
        /// the frame under it, but only for channels whose fugai entry for that frame is above zero.
        /// </summary>
        private void 播放起始线1_MouseUp(object sender, MouseEventArgs e)
        {
            int 动作位置 = 0;
            // Integer math turns the line's pixel position into a frame index. Example: Left 300,
            // 效果预览.Width 100 and 放大倍率 2 give 200 / 2 / 2 = 50.
            动作位置 = (播放起始线1.Left - 效果预览.Width) / 2 / 放大倍率;
            if (label27.Text.Length > 3)
            {
                // A fresh array sets every channel to zero before the masked copy below, so
                // channels outside the mask end at 0.
                DMX512 = new byte[fsize];
                // A position past the last whole frame of 定点同步演示 falls back to frame 0, and the
                // action, background and music lines go back to their start.
                if (动作位置 >= 定点同步演示.Length / fsize)
                {
                    动作位置 = 0;
                    动作线1.Left = 动作预览.Width;
                    动作背景线1.Left = 动作预览.Width;
                    音乐线1.Left = 0;
                }
                byte[] 动作归零 = new byte[fsize];
                byte[] 新增值 = new byte[fsize];
                // Each frame of 定点同步演示 is fsize bytes, so frame 50 starts at byte 50 * fsize.
                ByteCopy(新增值, 0, 定点同步演示, 动作位置 * fsize, fsize);
                // The mask is read from fugai for the same frame, except when 进入滑步 > 0 and 是否跟随动作
                // is non-zero. Then 动作归零 stays all zero and DMX512 stays all zero.
                if (进入滑步 > 0)
                {
                    if (是否跟随动作 == 0) ByteCopy(动作归零, 0, fugai, 动作位置 * fsize, fsize);
                }
                else ByteCopy(动作归零, 0, fugai, 动作位置 * fsize, fsize);
                // Only channels with a non-zero mask byte take the new value. The others stay 0.
                for (int 偏移 = 0; 偏移 < fsize; 偏移++)
                {
                    if (动作归零[偏移] > 0) DMX512[偏移] = 新增值[偏移];
                }
            }
        }

        private void axWindowsMediaPlayer1_Enter(object sender, EventArgs e)
        {

        }

        private void button35_Click(object sender, EventArgs e)
        {
            通道选择框.Visible = false;
        }
        /// <summary>
        /// Sets DMX512 for frame 0. Every channel first takes frame 0 of 定点同步演示. Then each channel
        /// listed in tongbufugai whose fugai byte for frame 0 is zero is overwritten with frame 0
        /// of 定点演示文件.
        /// </summary>
        private void 切换第一步()
        {
            byte[] 动作归零 = new byte[fsize];
            byte[] 新增值 = new byte[fsize];
            ByteCopy(新增值, 0, 定点同步演示, 0, fsize);
            if (进入滑步 > 0)
            {
                if (是否跟随动作 == 0) ByteCopy(动作归零, 0, fugai, 0, fsize);
            }
            else ByteCopy(动作归零, 0, fugai, 0, fsize);
            // 执行转移操作
            for (int 偏移 = 0; 偏移 < fsize; 偏移++)
            {
                DMX512[偏移] = 新增值[偏移];
            }
            // The removals below act on this copy, so tongbufugai itself keeps its entries.
            List<int> 剩余通道 = new List<int>();
            foreach (int 通道 in tongbufugai)
            {
                剩余通道.Add(通道);
            }
            新增值 = new byte[fsize];
            动作归零 = new byte[fsize];
            // Here the frame 0 mask is always read from fugai, whatever 进入滑步 and 是否跟随动作 hold.
            ByteCopy(动作归零, 0, fugai, 0, fsize);
            ByteCopy(新增值, 0, 定点演示文件, 0, fsize);
            int ffsize = fsize;
            for (int 偏移 = 0; 偏移 < ffsize; 偏移++)
            {
                // List.Remove drops only the first match, so a channel listed twice in tongbufugai
                // keeps one entry. Example: tongbufugai {3, 5} with fugai[3] = 1 leaves only
                // channel 5.
                if (动作归零[偏移] > 0) 剩余通道.Remove(偏移);
            }
            foreach (int 通道 in 剩余通道)
            {
                // Every entry of tongbufugai has to be a valid index into DMX512 and 新增值, that is,
                // below fsize.
                DMX512[通道] = 新增值[通道];
            }
        }
        /// <summary>
        /// Decodes the whole file into one mono float array in audioSamples, then runs the beat
        /// search. The three lists are cleared first so results from an earlier song do not mix in.
        /// A failure only shows a message box, and the reader is disposed in every case.
        /// </summary>
        private void AnalyzeMP3File(string filePath)
        {
            try
            {
                // 清除之前的分析数据
                spectrumFrames.Clear();
                beatPositions.Clear();
                energyHistory.Clear();
                // 读取MP3文件
                audioFileReader = new NLayerAudioFileReader(filePath);
                sampleRate = audioFileReader.WaveFormat.SampleRate;
                // 准备存储音频样本
                List<float> samples = new List<float>();
                float[] buffer = new float[4096];
                int read;
                // 读取所有音频样本
                while ((read = audioFileReader.Read(buffer, 0, buffer.Length)) > 0)
                {
                    // 将立体声转换为单声道（如果需要的话）
                    if (audioFileReader.WaveFormat.Channels == 2)
                    {
                        // Stereo data is interleaved as left, right pairs, and each pair is
                        // averaged. Example: 0.4 and -0.2 give 0.1. This relies on each read
                        // returning an even count.
                        for (int i = 0; i < read; i += 2)
                        {
                            samples.Add((buffer[i] + buffer[i + 1]) / 2.0f);
                        }
                    }
                    else
                    {
                        // Take(read) is needed because the last read may fill only part of the
                        // 4096-float buffer.
                        samples.AddRange(buffer.Take(read));
                    }
                }
                audioSamples = samples.ToArray();
                // 开始分析
                ProcessAudioAnalysis();
            }
            catch (Exception ex)
            {
                MessageBox.Show("文件分析失败: " + ex.Message);
            }
            finally
            {
                audioFileReader?.Dispose();
            }
        }
        private void ProcessAudioAnalysis()
        {
            // FFT_SIZE is set here before the frame count is taken. DrawBeatMarkers later uses the
            // same value to rebuild that count.
            FFT_SIZE = 512;
            // 检测节拍点
            var totalFrames = (audioSamples.Length - FFT_SIZE) / HOP_SIZE + 1;
            for (int frame = 0; frame < totalFrames; frame++)
            {
                int startIdx = frame * HOP_SIZE;
                float[] frameSamples = new float[FFT_SIZE];
                Array.Copy(audioSamples, startIdx, frameSamples, 0, FFT_SIZE);
                // 计算帧能量
                double frameEnergy = CalculateFrameEnergy(frameSamples);
                // The history grows by one entry per frame and is never trimmed here.
                // IsBeatDetected reads only its most recent window.
                energyHistory.Add(frameEnergy);
                // 检测节拍
                if (energyHistory.Count > ENERGY_HISTORY_SIZE)
                {
                    if (IsBeatDetected(frameEnergy, energyHistory))
                    {
                        // Beats are stored as frame indices. The first sample of the frame is
                        // frame * HOP_SIZE.
                        beatPositions.Add(frame);
                    }
                }
            }
        }
        /// <summary>
        /// Returns the root mean square of the frame. Example: {0.5, -0.5, 0.5, -0.5} gives
        /// sqrt(1.0 / 4) = 0.5. An empty array gives NaN.
        /// </summary>
        private double CalculateFrameEnergy(float[] samples)
        {
            double sum = 0;
            foreach (float sample in samples)
            {
                sum += sample * sample;
            }
            return Math.Sqrt(sum / samples.Length);
        }

        /// <summary>
        /// 检测当前帧是否为节拍点
        /// </summary>
        /// <param name="currentEnergy">当前帧的能量值</param>
        /// <param name="history">能量历史记录列表</param>
        /// <returns>是否检测到节拍</returns>
        private bool IsBeatDetected(double currentEnergy, List<double> history)
        {
            // The current value is already the last entry, so at least ENERGY_HISTORY_SIZE earlier
            // values must exist.
            if (history.Count <= ENERGY_HISTORY_SIZE) return false;
            // 1. 计算历史窗口的平均值和标准差
            // 只取最近ENERGY_HISTORY_SIZE个值用于计算
            var recentHistory = history
                .Take(history.Count - 1) // 排除当前值
                .Skip(history.Count - ENERGY_HISTORY_SIZE - 1)
                .ToArray();
            var averageEnergy = recentHistory.Average();
            // This is the population standard deviation, dividing by the window size.
            var stdDev = Math.Sqrt(recentHistory
                .Average(v => Math.Pow(v - averageEnergy, 2)));
            // 2. 计算动态阈值
            // 阈值 = 平均值 + sensitivity * 标准差
            BEAT_SENSITIVITY = 2.5;
            // Example: average 0.1 and deviation 0.02 give a threshold of 0.15. The second test
            // also needs more than 0.1 * 1.5 = 0.15, so a current energy of 0.16 counts as a beat.
            double threshold = averageEnergy + BEAT_SENSITIVITY * stdDev;
            // 3. 判断是否为节拍点
            // 条件1：当前能量超过阈值
            // 条件2：当前能量比平均值显著高（防止噪声干扰）
            return currentEnergy > threshold &&
                   currentEnergy > averageEnergy * 1.5;
        }
        /// <summary>
        /// Windows the first FFT_SIZE samples, runs a forward complex FFT on them with zero
        /// imaginary parts, and returns the magnitudes of the lower half of the bins. The FFT takes
        /// log2 of the size, so FFT_SIZE must be a power of two (512 gives 9), and samples needs at
        /// least FFT_SIZE entries. Bin i lies at i * sampleRate / FFT_SIZE hertz, for example about
        /// 86 Hz per bin at 44100 Hz.
        /// </summary>
        private double[] CalculateFFTSpectrum(float[] samples)
        {
            // 应用汉明窗
            var windowedSamples = ApplyHammingWindow(samples);
            // 执行FFT
            var fftBuffer = new NAudio.Dsp.Complex[FFT_SIZE];
            for (int i = 0; i < FFT_SIZE; i++)
            {
                fftBuffer[i] = new NAudio.Dsp.Complex
                {
                    X = windowedSamples[i],
                    Y = 0
                };
            }
            FastFourierTransform.FFT(true, (int)Math.Log(FFT_SIZE, 2.0), fftBuffer);
            // 计算频谱幅度
            double[] spectrum = new double[FFT_SIZE / 2];
            for (int i = 0; i < FFT_SIZE / 2; i++)
            {
                spectrum[i] = Math.Sqrt(fftBuffer[i].X * fftBuffer[i].X +
                                      fftBuffer[i].Y * fftBuffer[i].Y);
            }
            return spectrum;
        }
        private float[] ApplyHammingWindow(float[] samples)
        {
            float[] windowed = new float[samples.Length];
            for (int i = 0; i < samples.Length; i++)
            {
                // Hamming weights are 0.08 at both ends and 1.0 at the centre, which tapers the
                // frame edges before the FFT.
                double window = 0.54 - 0.46 * Math.Cos(2.0 * Math.PI * i / (samples.Length - 1));
                windowed[i] = samples[i] * (float)window;
            }
            return windowed;
        }
        /// <summary>
        /// Draws only the beat markers on top of the waveform already in resultBitmap. Assigning
        /// Image again makes the box show the change.
        /// </summary>
        private void DrawResults()
        {
            int width = waveDisplay.Width;
            int height = waveDisplay.Height;
            using (Graphics g = Graphics.FromImage(resultBitmap))
            {
                DrawBeatMarkers(g, width, height);
            }
            waveDisplay.Image = resultBitmap;
        }
        /// <summary>
        /// Resizes the strip to the song length and draws the waveform again from the bytes field
        /// that DrawSpectrogram filled, so DrawSpectrogram must have run for the current song
        /// first.
        /// </summary>
        private void 重绘频谱()
        {
            if (mp3File != null)
            {
                string durationText = mp3File.Duration.ToString();
                // The duration text is read as hh:mm:ss, with minutes at index 3 and seconds at
                // index 6, so hours are not counted. Example: 00:03:25 gives 205 seconds and, with
                // 放大倍率 2, a width of 205 * 20 * 2 = 8200 pixels.
                int minutes = int.Parse(durationText.Substring(3, 2));
                int seconds = int.Parse(durationText.Substring(6, 2)) + minutes * 60;
                waveDisplay.Width = seconds * 20 * 放大倍率;
                歌曲时间.Text = "/" + minutes.ToString() + ":" + (seconds % 60).ToString("00");
                var worker = new BackgroundWorker();
                worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
                // Worker_DoWork runs on a thread-pool thread, and this method does not wait for
                // it.
                worker.RunWorkerAsync();

                int width = waveDisplay.Width;
                int height = waveDisplay.Height;
                resultBitmap = new Bitmap(width, height);

                using (Graphics g = Graphics.FromImage(resultBitmap))
                {
                    g.Clear(Color.Black);

                    for (int i = 0; i < bytes.Length; i += 2)
                    {
                        // Each pair of bytes is one signed 16-bit little-endian sample. Example:
                        // 0x00, 0x80 gives -32768, which is -1.0.
                        short data = (short)(bytes[i] | bytes[i + 1] << 8); //将8位转换成16位
                        readersamples[i / 2] = data / 32768f; //short最大 32767，现在测试最小 -32768
                    }
                    width = waveDisplay.Width;
                    // The drawing height is twice the box height, and points below the middle are
                    // mirrored. Example with a 100-pixel box: -0.6 maps to 40, and 0.6 maps to 160
                    // and then to 200 - 160 = 40. Louder samples sit higher and silence sits at
                    // the bottom edge.
                    height = waveDisplay.Height * 2;
                    int[] points = new int[width];


                    g.Clear(Color.Black);

                    Pen pen = new Pen(Color.Green, 1);
                    // Each column draws one sample with no averaging. Example: 9,000,000 samples
                    // over 8200 columns picks every 1097th sample. Fewer samples than columns
                    // gives 0, and every column then uses sample 0.
                    int samplesPerColumn = readersamples.Length / width;
                    for (int i = 0; i < width; i++)
                    {
                        int top = (int)((0.5f + 0.5f * readersamples[i * samplesPerColumn]) * height);
                        points[i] = top;
                        if (top > height / 2)
                            top = height - top;

                        if (i != 0)
                        {
                            int rawTop = (int)((0.5f + 0.5f * readersamples[(i - 1) * samplesPerColumn]) * height);
                            if (rawTop > height / 2)
                                rawTop = height - rawTop;

                            g.DrawLine(pen, i - 1, rawTop, i, top);
                        }
                    }
                    // The height passed here is the doubled one, so markers reach height / 4,
                    // which is half the visible box.
                    DrawBeatMarkers(g, width, height);
                    waveDisplay.Image = resultBitmap;
                }
            }
        }
        /// <summary>
        /// Despite the name, it draws a waveform. It reads all decoded PCM from reader into bytes
        /// and readersamples, which 重绘频谱 reuses later. The width and height arguments are replaced
        /// by values taken from waveDisplay.
        /// </summary>
        private void DrawSpectrogram(Graphics g, int width, int height)
        {
            bytes = new byte[reader.Length];
            reader.Read(bytes, 0, (int)reader.Length);

            readersamples = new float[bytes.Length / 2];
            // Every 16-bit value becomes one sample. Stereo data stays interleaved, so consecutive
            // samples alternate between channels.
            for (int i = 0; i < bytes.Length; i += 2)
            {
                short data = (short)(bytes[i] | bytes[i + 1] << 8); //将8位转换成16位
                readersamples[i / 2] = data / 32768f; //short最大 32767，现在测试最小 -32768
            }
            width = waveDisplay.Width;
            height = waveDisplay.Height * 2;
            int[] points = new int[width];


            g.Clear(Color.Black);

            Pen pen = new Pen(Color.Green, 1);
            int samplesPerColumn = readersamples.Length / width;
            for (int i = 0; i < width; i++)
            {
                int top = (int)((0.5f + 0.5f * readersamples[i * samplesPerColumn]) * height);
                points[i] = top;
                if (top > height / 2)
                    top = height - top;

                if (i != 0)
                {
                    int rawTop = (int)((0.5f + 0.5f * readersamples[(i - 1) * samplesPerColumn]) * height);
                    if (rawTop > height / 2)
                        rawTop = height - rawTop;

                    g.DrawLine(pen, i - 1, rawTop, i, top);
                }
            }
        }
        private void DrawBeatMarkers(Graphics g, int width, int height)
        {
            if (beatPositions.Count == 0) return;
            var totalFrames = (audioSamples.Length - FFT_SIZE) / HOP_SIZE + 1;
            // Example: width 8200 and 10000 frames give 0.82 pixels per frame. Frame 5000 is then
            // drawn at x = 4100.
            float scaleX = (float)width / totalFrames;
            using (Pen beatPen = new Pen(Color.Yellow, 1))
            using (Font font = new Font("Arial", 8))
            using (SolidBrush brush = new SolidBrush(Color.Yellow))
            {
                // 1. 设置一个合适的合并容差（像素）。
                float tolerance = 2.0f / scaleX * 放大倍率;
                // 2. 创建一个哈希集合来存储最终保留下来的元素。
                HashSet<int> retainedNumbers = new HashSet<int>();
                // 3. 遍历原列表中的每一个数字。
                foreach (int currentNumber in beatPositions)
                {
                    // The merge is greedy in list order. A beat is kept only when no beat kept
                    // before it is within the tolerance, so the first beat of a cluster wins.
                    bool shouldAdd = true;
                    // 4. 检查当前数字是否与已保留列表中的任何数字相邻（差值小于容差）。
                    foreach (int retainedNum in retainedNumbers)
                    {
                        if (Math.Abs(currentNumber - retainedNum) < tolerance)
                        {
                            shouldAdd = false; // 发现相邻数字，不添加
                            break;
                        }
                    }
                    // 5. 如果当前数字与所有已保留的数字都不相邻，则将其加入结果集。
                    if (shouldAdd)
                    {
                        retainedNumbers.Add(currentNumber);
                    }
                }
                var simplifiedBeatPositions = retainedNumbers.ToArray();
                foreach (int beatPos in simplifiedBeatPositions)
                {
                    float x = beatPos * scaleX;
                    g.DrawLine(beatPen, x, 0, x, height / 4);
                }
            }
        }
        private void DrawWaveform()
        {
        }
        /// <summary>
        /// Holds the token source of the latest load. It is replaced on every call to 加载音乐, and the
        /// earlier one is cancelled only while _isAnalysisRunning is set.
        /// </summary>
        private CancellationTokenSource _currentAnalysisCts;
        /// <summary>
        /// Finds the file in 根目录\音乐\ and its subfolders that matches the name in the selected row
        /// of 非音频列表, loads it, reads its BPM tag, and draws and analyses it on a thread-pool task.
        /// </summary>
        private async Task 加载音乐()
        {
            try
            {
                // 取消之前正在进行的分析任务
                if (_isAnalysisRunning && _currentAnalysisCts != null)
                {
                    _currentAnalysisCts.Cancel();
                }
                // 创建新的取消令牌
                _currentAnalysisCts = new CancellationTokenSource();
                var cancellationToken = _currentAnalysisCts.Token;

                歌名.Text = "正在加载音频，请稍候...";
                string songName = "";
                // 非音频列表.Tag holds the selected row index as text, and the song name is in that
                // row's second column.
                if (非音频列表.Items.Count > 0) songName = 非音频列表.Items[int.Parse(非音频列表.Tag.ToString())].SubItems[1].Text;
                // 1. 设置你要寻找文件的文件夹路径
                string folderPath = 根目录 + "\\音乐\\";

                // 3. 获取文件夹下的所有文件（包括子目录中的文件）
                string[] files = Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories);

                // Files are visited in the order Directory.GetFiles returns them. Each file that
                // does not match hides the music area and resets 歌名, and a later match shows it
                // again.
                foreach (string file in files)
                {
                    FileInfo fileInfo = new FileInfo(file);
                    Console.WriteLine(fileInfo.Name);
                    // The names are compared only up to the shorter length. With an empty songName
                    // every file matches, and the first one is picked.
                    int prefixLength = Math.Min(fileInfo.Name.Length, songName.Length);
                    if (fileInfo.Name.Substring(0, prefixLength) == songName.Substring(0, prefixLength))
                    {
                        OpenFileDialog ofd = new OpenFileDialog();
                        音乐区.Visible = true;
                        歌名.Text = Path.GetFileName(fileInfo.Name);
                        歌名.Tag = fileInfo;
                        // FileInfo.ToString() gives the path it was made from, here the full path
                        // from GetFiles. 获取BPM reads the same path back from 歌名.Tag.
                        Music.FileName = 歌名.Tag.ToString();
                        Music.MusicPlay(false);
                        Music.Stop();
                        int width = waveDisplay.Width;
                        int height = waveDisplay.Height;
                        // A blank black image is shown at once while the slower drawing and
                        // analysis run on the task.
                        resultBitmap = new Bitmap(width, height);
                        using (Graphics g = Graphics.FromImage(resultBitmap))
                        {
                            g.Clear(Color.Black);
                            waveDisplay.Image = resultBitmap;
                        }
                        // LoadAudio must come before the task, because DrawSpectrogram reads the
                        // reader and the strip width that LoadAudio sets.
                        LoadAudio(fileInfo.ToString());
                        获取BPM();
                        音乐区.Focus();
                        // 启动异步分析任务

                        await Task.Run(() =>


            {
                width = waveDisplay.Width;
                height = waveDisplay.Height;
                resultBitmap = new Bitmap(width, height);

                using (Graphics g = Graphics.FromImage(resultBitmap))
                {
                    g.Clear(Color.Black);
                    DrawSpectrogram(g, width, height);
                    // The strip is a control of the UI thread, so its image is set there.
                    waveDisplay.Invoke((Action)(() => waveDisplay.Image = resultBitmap));
                }
                AnalyzeMP3File(fileInfo.ToString());
                // Must follow the analysis, because DrawBeatMarkers uses beatPositions and
                // audioSamples. It draws on the bitmap the strip shows, so it runs on the UI
                // thread.
                waveDisplay.Invoke((Action)DrawResults);
            });
                        // Only the first matching file is loaded.
                        break;
                    }
                    else
                    {
                        音乐区.Visible = false;
                        歌名.Text = ".";
                        歌名.Tag = null;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // 任务被取消，这是预期的行为，不需要特殊处理
            }
            catch (Exception ex)
            {
                // A load that fails (no music folder, a file that does not decode) shows no song,
                // as a folder without a match does, and says why instead of the loading message.
                音乐区.Visible = false;
                歌名.Text = "音乐加载失败: " + ex.Message;
                歌名.Tag = null;
            }
            finally
            {
                // Runs after success, cancellation or failure.
                _isAnalysisRunning = false;
            }
        }
        /// <summary>
        /// Lets the user pick an MP3, writes its name into the selected row of 非音频列表, and copies
        /// the file into the project's music folder. 加载音乐 then finds the file there by that name.
        /// </summary>
        private async void button36_Click(object sender, EventArgs e)
        {
            // 选择文件
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "请选择要打开的文件";
            // 是否允许多选文件
            ofd.Multiselect = false;
            ofd.Filter = "音频|*.mp3";
            ofd.FilterIndex = 2;
            //是否记忆上次打开的文件夹
            ofd.RestoreDirectory = true;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                歌名.Text = Path.GetFileName(ofd.FileName);
                // When the list is empty, no name is stored, and 加载音乐 then matches the first file
                // in the folder.
                if (非音频列表.Items.Count > 0) 非音频列表.Items[int.Parse(非音频列表.Tag.ToString())].SubItems[1].Text = 歌名.Text;
                //这里的判断是为了确保没有文件夹的时候也能进行存储
                if (Directory.Exists(根目录 + "\\音乐\\"))
                {
                    //已存在文件夹
                }
                else
                {
                    //此处为没有文件夹的时候创建文件夹
                    Directory.CreateDirectory(根目录 + "\\音乐\\");
                }
                // A file with the same name in the folder is kept and not overwritten, so that
                // copy is the one that gets loaded.
                if (File.Exists(根目录 + "\\音乐\\" + 歌名.Text))
                {
                    //已存在文件
                }
                else
                {
                    //不存在文件
                    //直接保存文件
                    File.Copy(ofd.FileName, 根目录 + "\\音乐\\" + 歌名.Text);
                }
                //读取文件
                歌名.Tag = ofd.FileName;
                await 加载音乐();
            }
            音乐区.Focus();
        }
        private void 获取BPM()
        {
            // Requires 歌名.Tag to be set.
            string filePath = 歌名.Tag.ToString();
            // The calls are late-bound through dynamic. Outside Mono, the Windows
            // Shell.Application COM object reads the file's System.Music.BeatsPerMinute property.
            dynamic shell = Type.GetType("Mono.Runtime") == null ? Activator.CreateInstance(Type.GetTypeFromProgID("Shell.Application")) : new ShellApplication();
            dynamic folder = shell.NameSpace(Path.GetDirectoryName(filePath));
            dynamic folderItem = folder.ParseName(Path.GetFileName(filePath));
            string tagValue = folderItem.ExtendedProperty("System.Music.BeatsPerMinute");
            bpm1.Text = tagValue;
        }
        private void 音乐区_Scroll(object sender, ScrollEventArgs e)
        {
            Point point = 音乐区.AutoScrollPosition;
            // AutoScrollPosition reads back negative and is set with positive values. Example: a
            // scroll of 300 reads as -300 and is set as 300. The vertical value is copied the same
            // way.
            point.X = -point.X;
            动作层2.AutoScrollPosition = point;
            // The ruler's Left follows the negative offset, so it moves with the content.
            动作刻度.Left = 动作层2.AutoScrollPosition.X;
        }

        /// <summary>
        /// Appends every effect stored in an .ivd file to 总工程 and to 非音频列表. Each effect gets "(导入)"
        /// added to its name.
        /// </summary>
        private void 从已有的工程导入ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Title = "请选择要打开的文件";
            // 是否允许多选文件
            ofd.Multiselect = false;
            ofd.Filter = "配置文件|*.ivd";
            ofd.FilterIndex = 2;
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                using (FileStream fsRead = new FileStream(ofd.FileName, FileMode.OpenOrCreate, FileAccess.Read))
                {
                    byte[] imported = { };
                    byte[] effectData = { };
                    Array.Resize(ref imported, (int)(fsRead.Length));
                    int readCount = fsRead.Read(imported, 0, (int)fsRead.Length);
                    int count = 0;
                    int startBlock = 0;
                    int endBlock = 0;
                    // The effect count sits in 2 bytes at offset 1024 * 24 = 24576.
                    count = ByteCopy(count, imported, 1024 * 24, 2);
                    for (int effect = 0; effect < count; effect++)
                    {
                        string number = (非音频列表.Items.Count + 1).ToString();
                        string title = "效果" + number;
                        ListViewItem item = 非音频列表.Items.Add(number);//一级菜单
                        item.SubItems.Add(title);//二级菜单
                        // The index table follows the count. Entries effect and effect+1 are the start and
                        // end block numbers of that effect, and each block is 4096 bytes.
                        startBlock = ByteCopy(startBlock, imported, 1024 * 24 + 2 + effect * 2, 2);
                        endBlock = ByteCopy(endBlock, imported, 1024 * 24 + 2 + (effect + 1) * 2, 2);
                        int length = endBlock - startBlock;
                        Array.Resize(ref effectData, length * 4096);
                        ByteCopy(effectData, 0, imported, startBlock * 4096, length * 4096);
                        byte[] nameByte = new byte[28];
                        ByteCopy(nameByte, 0, effectData, 6, 26);
                        // The title is read from bytes 6 to 31 of the effect with the system ANSI
                        // code page, and the padding NULs are removed.
                        string name = Encoding.Default.GetString(nameByte).Replace("\0", "");
                        非音频列表.Items[非音频列表.Items.Count - 1].SubItems[1].Text = name + "(导入)";
                        nameByte = Encoding.Default.GetBytes(name + "(导入)");
                        // Writes the renamed name back into the block's 26-byte title field, cut
                        // to that length.
                        Array.Resize(ref nameByte, 26);
                        ByteCopy(effectData, 6, nameByte, 0, 26);


                        // After Add, Items.Count is k + 1 when k effects were listed, so this
                        // offset is table entry k: the end block of the last effect in 总工程. It
                        // becomes the start of the new effect.
                        startBlock = ByteCopy(startBlock, 总工程, 1024 * 24 + 非音频列表.Items.Count * 2, 2);

                        // Table entry k + 1 becomes the new end block, and the count becomes k +
                        // 1. This only lines up when the list count equals the effect count in
                        // 总工程.
                        ByteCopy(总工程, 1024 * 24 + (非音频列表.Items.Count + 1) * 2, startBlock + length, 2);
                        ByteCopy(总工程, 1024 * 24, 非音频列表.Items.Count, 2);
                        Array.Resize(ref 总工程, 总工程.Length + length * 4096);

                        // The data is copied at startBlock * 4096 in the enlarged array. This
                        // matches the added space only when the earlier effects end exactly at the
                        // old end of 总工程.
                        ByteCopy(总工程, startBlock * 4096, effectData, 0, length * 4096);

                    }
                }
            }
        }

        private void button37_Click(object sender, EventArgs e)
        {
            // Toggles the checkbox and runs its handler directly.
            if (动作预览.Checked == false) 动作预览.Checked = true;
            else 动作预览.Checked = false;
            动作预览_CheckedChanged(sender, e);
        }

        private void 动作预览_CheckedChanged_1(object sender, EventArgs e)
        {

        }

        private async void button38_Click(object sender, EventArgs e)
        {
            if (音乐扩展区.Visible)
            {
                音乐扩展区.Visible = false;

            }
            else
            {
                音乐扩展区.Visible = true;

                // Example: tabPage1 800 high and a music area 300 high give 动作层2 448 and 动作层 480.
                // The toolbar then starts at 482.
                动作层2.Height = tabPage1.Height - 音乐扩展区.Height - 50 + 18 - 20;
                动作层.Height = tabPage1.Height - 音乐扩展区.Height - 50 + 50 - 20;
                工具栏.Top = 动作层.Height + 2;
                音乐扩展区.Top = 动作层.Height + 工具栏.Height;
                工具栏.Visible = true;
                效果层.Visible = false;
                // The song is loaded again each time the area is shown.
                await 加载音乐();
            }
        }

        private void waveDisplay_Click(object sender, EventArgs e)
        {

        }

        private void 音乐区_Paint(object sender, PaintEventArgs e)
        {

        }

        private void 动作层2_Scroll_1(object sender, ScrollEventArgs e)
        {
            Point point = 动作层2.AutoScrollPosition;
            point.X = -point.X;
            音乐区.AutoScrollPosition = point;
            动作刻度.Left = 动作层2.AutoScrollPosition.X;
        }
        private void 播放起始线1_Click(object sender, EventArgs e)
        {

        }
        private void 动作刻度_Paint_2(object sender, PaintEventArgs e)
        {

        }

        private void 动作层背景_Paint_1(object sender, PaintEventArgs e)
        {

        }

        private void 坐标_Paint(object sender, PaintEventArgs e)
        {

        }

        private void 地址分组_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Reruns 冲突分析 whenever the address group changes.
            冲突分析();
        }

        private void axWindowsMediaPlayer1_Enter_1(object sender, EventArgs e)
        {

        }

        private void waveDisplay_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int left = e.X;
                // The click is clamped between 7 and 动作播放最大值, the limit waveDisplay_MouseDown sets
                // before the drag.
                if (left < 7) left = 7;
                if (left > 动作播放最大值) left = 动作播放最大值;
                播放起始线1.Left = left + 68;
                音乐起始线1.Left = left + 音乐区.AutoScrollPosition.X + 68;
                // The scroll offset added above cancels out, so this is (left - 7) / strip width.
                // Example: left 7 gives 0, and left 1007 on an 8200-pixel strip gives 1000 / 8200
                // ≈ 0.122.
                Music.Schedule = ((音乐起始线1.Left - 音乐区.AutoScrollPosition.X - 75) * 1.0) / (waveDisplay.Width * 1.0);
            }
            {
                int 动作位置 = 0;
                if (label27.Text.Length > 3)
                {
                    动作位置 = (播放起始线1.Left - 效果预览.Width) / 2 / 放大倍率;
                    // Stops when the frame would start past the end of 定点同步演示, and leaves DMX512
                    // unchanged.
                    if (动作位置 * fsize > 定点同步演示.Length) return;

                    if (动作位置 >= 定点同步演示.Length / fsize)
                    {
                        动作位置 = 0;
                        动作线1.Left = 动作预览.Width;
                        动作背景线1.Left = 动作预览.Width;
                        音乐线1.Left = 0;
                    }
                    byte[] 动作归零 = new byte[fsize];
                    byte[] 新增值 = new byte[fsize];
                    ByteCopy(新增值, 0, 定点同步演示, 动作位置 * fsize, fsize);
                    if (进入滑步 > 0)
                    {
                        if (是否跟随动作 == 0) ByteCopy(动作归零, 0, fugai, 动作位置 * fsize, fsize);
                    }
                    else ByteCopy(动作归零, 0, fugai, 动作位置 * fsize, fsize);
                    // Cleared only after the early return above, so a release past the data keeps
                    // the current output.
                    DMX512 = new byte[fsize];
                    for (int 偏移 = 0; 偏移 < fsize; 偏移++)
                    {
                        if (动作归零[偏移] > 0) DMX512[偏移] = 新增值[偏移];
                    }
                }
            }
        }

        /// <summary>
        /// While the left button is held, the lines follow the mouse with the same clamping as on
        /// release. The playback fraction and DMX512 are set only on release.
        /// </summary>
        private void waveDisplay_MouseMove(object sender, MouseEventArgs e)
        {

            if (e.Button == MouseButtons.Left)
            {
                int left = e.X;
                if (left < 7) left = 7;
                if (left > 动作播放最大值) left = 动作播放最大值;
                播放起始线1.Left = left + 68;
                音乐起始线1.Left = left + 音乐区.AutoScrollPosition.X + 68;
            }
        }

        private void waveDisplay_MouseDown(object sender, MouseEventArgs e)
        {
            // The drag limit starts at 76 and grows to the right edge of the farthest Label in
            // 动作层背景 that is not coloured 滑步颜色. The playhead then cannot pass the last block.
            动作播放最大值 = 76;
            
            foreach (Control c in 动作层背景.Controls)
            {
                if (c is Label && c.BackColor != 滑步颜色)
                {
                    
                    int rightEdge = (c.Left + c.Width);
                    if (rightEdge > 动作播放最大值) 动作播放最大值 = rightEdge;
                }
            }
            // Runs 生成点击同步文件 before the drag, ahead of the release handler that reads 定点同步演示.
            生成点击同步文件();
        }

        private void button39_Click(object sender, EventArgs e)
        {
            音乐扩展区.Visible = false;

            // Example: a 动作层背景 1200 high gives 动作层2 218 and 动作层 250. The effect layer then fills
            // the rest of tabPage2 below the toolbar.
            动作层2.Height = 动作层背景.Height / 6 + 18;
            动作层.Height = 动作层背景.Height / 6 + 50;
            音乐扩展区.Top = 动作层.Height;
            工具栏.Visible = true;
            效果层.Visible = true;
            工具栏.Top = 动作层.Height + 2;
            效果层.Top = 动作层.Height + 工具栏.Height + 1;
            效果层.Height = tabPage2.Height - 动作层.Height - 3;
            效果层2.Width = 效果层.Width;
            效果层2.Height = 效果层.Height - 效果刻度.Height - 15;
        }
        private void LoadAudio(string filename)
        {

            // NLayer decodes the MP3 frames in managed code. reader stays open for
            // DrawSpectrogram, which reads all of its PCM.
            reader = new Mp3FileReader(filename, waveFormat => new NLayerMp3FrameDecompressor(waveFormat));


            // mp3File gives the duration. It is parsed as hh:mm:ss, the same way 重绘频谱 parses it.
            mp3File = new Mp3File(filename);
            string durationText = mp3File.Duration.ToString();
            int minutes = int.Parse(durationText.Substring(3, 2));
            int seconds = int.Parse(durationText.Substring(6, 2)) + minutes * 60;
            waveDisplay.Width = seconds * 20 * 放大倍率;

            歌曲时间.Text = "/" + minutes.ToString() + ":" + (seconds % 60).ToString("00");


            var worker = new BackgroundWorker();
            worker.DoWork += new DoWorkEventHandler(Worker_DoWork);
            worker.RunWorkerAsync();
        }
        private void 通道模式_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Byte 41 of 灯控参数 takes the selected mode index. No selection, which is -1, becomes
            // 255 under the unchecked cast.
            灯控参数[41] = (byte)通道模式.SelectedIndex;
        }


        private void 动作素材块_Click_1(object sender, EventArgs e)
        {

        }

        private void label23_Click(object sender, EventArgs e)
        {

        }



        private void 重置255_Click(object sender, EventArgs e)
        {
            // comboBox4 gives the channel count, and every channel is set to 255.
            byte[] 数组 = new byte[int.Parse(comboBox4.Text)];
            for (int i = 0; i < 数组.Length; i++)
            {
                数组[i] = 255;
            }

            int startDmxIndex;
            // The start channel is textBox1 minus one, plus 512 per group after A. Example:
            // channel 10 in group C gives 9 + 1024 = 1033. A group text other than B, C or D adds
            // nothing.
            startDmxIndex = int.Parse(textBox1.Text) - 1;
            if (灯库地址分组.Text == "B") startDmxIndex += 512;
            if (灯库地址分组.Text == "C") startDmxIndex += 1024;
            if (灯库地址分组.Text == "D") startDmxIndex += 1536;
            ByteCopy(DMX512, startDmxIndex, 数组, 0, int.Parse(comboBox4.Text));
            // The slider control's own buffer gets the same values from its index 0, and is then
            // redrawn.
            ByteCopy(lTrackBar2.DMX, 0, 数组, 0, int.Parse(comboBox4.Text));
            lTrackBar2.重绘();
        }

        private void 重置0_Click(object sender, EventArgs e)
        {
            // A new array is all zeros, so the range is set to 0 in DMX512 and in the slider
            // buffer.
            byte[] 数组 = new byte[int.Parse(comboBox4.Text)];

            int startDmxIndex;

            startDmxIndex = int.Parse(textBox1.Text) - 1;
            if (灯库地址分组.Text == "B") startDmxIndex += 512;
            if (灯库地址分组.Text == "C") startDmxIndex += 1024;
            if (灯库地址分组.Text == "D") startDmxIndex += 1536;
            ByteCopy(DMX512, startDmxIndex, 数组, 0, int.Parse(comboBox4.Text));
            ByteCopy(lTrackBar2.DMX, 0, 数组, 0, int.Parse(comboBox4.Text));
            lTrackBar2.重绘();
        }

        private void 灯库地址分组_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (textBox1.Text == "") textBox1.Text = "1";
            if (int.Parse(textBox1.Text) < 1) textBox1.Text = "1";
            // The start is clamped so the range fits in 512 channels. Example: 16 channels
            // starting at 500 give 516 > 512, so the start becomes 496. Text that is not a number
            // makes int.Parse throw.
            if (int.Parse(textBox1.Text) + int.Parse(comboBox4.Text) > 512) textBox1.Text = (512 - int.Parse(comboBox4.Text)).ToString();
            int startDmxIndex;
            startDmxIndex = int.Parse(textBox1.Text) - 1;
            if (灯库地址分组.Text == "B") startDmxIndex += 512;
            if (灯库地址分组.Text == "C") startDmxIndex += 1024;
            if (灯库地址分组.Text == "D") startDmxIndex += 1536;
            // Copies the other way from the reset handlers: the current DMX512 values of the range
            // are loaded into the slider buffer.
            ByteCopy(DMX512, startDmxIndex, lTrackBar2.DMX, 0, int.Parse(comboBox4.Text));
        }

        private void 音乐起始线1_Click(object sender, EventArgs e)
        {

        }

        private void 微调_KeyPress(object sender, KeyPressEventArgs e)
        {

        }
    }
}
