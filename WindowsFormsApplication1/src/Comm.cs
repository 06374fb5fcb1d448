/*
 * Wraps a SerialPort with a background reader thread that raises DataReceived for each chunk it
 * polls, a one-shot sender thread, and synchronous write and read calls. Open or Form1Open closes
 * the port, reopens it and starts the matching reader loop. Close shuts the port and clears the
 * volatile flags that each worker loop checks on every pass. Workers are not joined, and on any
 * error other than a timeout a worker calls Close itself and exits.
 */
using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace WindowsFormsApplication1
{
    public class Comm
    {

        /// <summary>
        /// Public so callers can set port name, baud rate and other settings before Open, which
        /// never sets them itself.
        /// </summary>
        public SerialPort serialPort;
        public delegate void EventHandle(byte[] readBuffer);
        public event EventHandle DataReceived;

        private Thread threadRead;
        private Thread threadSend;
        /// <summary>
        /// Volatile because worker loops read these flags while other threads clear them; without
        /// it a loop could keep a cached true and never exit.
        /// </summary>
        private volatile bool _keepReading;
        private volatile bool _keepSending;

        private byte[] bufSend;
        private int offSetSend;
        private int countSend;

        #region 变量初始化

        public Comm()
        {
            serialPort = new SerialPort();
            threadRead = null;
            _keepReading = false;//不读取数据
            threadSend = null;
            _keepSending = false;//不发送数据
            offSetSend = 0;
            countSend = 0;
        }
        #endregion

        #region 清缓存
        /// <summary>
        /// Empties both the receive and the transmit buffers, and does nothing while the port is
        /// closed.
        /// </summary>
        public void DiscardOutBuffer()
        {
            if (IsOpen)
            {
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
            }
        }
        #endregion

        #region 串口状态
        public bool IsOpen
        {
            get
            {
                return serialPort.IsOpen;
            }
        }
        #endregion

        #region 开始读取数据
        /// <summary>
        /// The flag check stops a second reader thread from starting while one runs, so StopReading
        /// or Close must clear it before another start.
        /// </summary>
        private void StartReading()
        {
            if (!_keepReading)
            {
                _keepReading = true;
                threadRead = new Thread(new ThreadStart(ReadPort));
                threadRead.Start();
            }
        }
        private void Form1StartReading()
        {
            if (!_keepReading)
            {
                _keepReading = true;
                threadRead = new Thread(new ThreadStart(Form1ReadPort));
                threadRead.Start();
            }
        }
        #endregion

        #region 开始发送数据
        /// <summary>
        /// Ignored while an earlier send is still running, so the buffer and counts are only
        /// replaced once that thread has cleared _keepSending.
        /// </summary>
        public void StartSending(byte[] buffer, int offSet, int count)
        {
            if (!_keepSending)
            {
                _keepSending = true;
                bufSend = buffer;
                offSetSend = offSet;
                countSend = count;

                threadSend = new Thread(new ThreadStart(SendPort));
                threadSend.Start();
            }
        }
        #endregion

        #region 停止读取数据
        private void StopReading()
        {
            if (_keepReading)
            {
                _keepReading = false;
                threadRead = null;
            }
        }
        #endregion

        #region 停止发送数据
        private void StopSending()
        {
            if (_keepSending)
            {
                _keepSending = false;
                threadSend = null;
            }
        }
        #endregion

        #region 发送数据
        /// <summary>
        /// 数据发送线程
        /// </summary>
        private void SendPort()
        {
            // Runs only one pass, because StopSending clears the flag after the write. A count of
            // zero or a closed port sends nothing but still ends the thread after 10 ms.
            while (_keepSending)
            {
                //是否要发送数据
                if (countSend != 0)
                {
                    //端口是否开启
                    if (IsOpen)
                    {
                        try
                        {
                            // A failed write closes the port, which also stops the reader loop.
                            serialPort.Write(bufSend, offSetSend, countSend);
                        }
                        catch (Exception) { Close(); return; }
                    }
                }
                Thread.Sleep(10);
                StopSending();
            }
        }
        #endregion

        #region 读取数据
        /// <summary>
        /// 数据读取线程
        /// </summary>
        private void Form1ReadPort()
        {
            // Reads exactly BytesToRead bytes into a fresh array per chunk and raises DataReceived
            // on this worker thread. It then pauses 100 ms, so bytes arriving during the pause
            // come out together in the next chunk.
            while (_keepReading)
            {
                if (serialPort.IsOpen)
                {
                    try
                    {
                        int bytes = serialPort.BytesToRead;
                        if (bytes > 0)
                        {
                            byte[] readBuffer = new byte[bytes];
                            serialPort.Read(readBuffer, 0, bytes);
                            if (DataReceived != null)
                                DataReceived(readBuffer);
                            Thread.Sleep(100);
                        }
                    }
                    catch (TimeoutException) { }
                    catch (Exception) { Close(); return; }
                }
            }
        }
        private void ReadPort()
        {
            while (_keepReading)
            {
                if (serialPort.IsOpen)
                {
                    try
                    {
                        int bytes = serialPort.BytesToRead;
                        if (bytes > 0)
                        {
                            byte[] readBuffer = new byte[bytes];
                            if (DataReceived != null)
                                DataReceived(readBuffer);
                        }
                    }
                    catch (TimeoutException) { }
                    catch (Exception) { Close(); return; }
                }
            }
        }
        #endregion

        #region 打开端口
        /// <summary>
        /// Close runs first so that any earlier reader or sender flag is cleared and StartReading
        /// can launch a fresh thread.
        /// </summary>
        public void Open()
        {
            Close();
            serialPort.Open();
            if (serialPort.IsOpen)
            {
                StartReading();
            }
            else
            {
                MessageBox.Show("串口打开失败！");
            }
        }
        /// <summary>
        /// Same sequence as Open, but starts the Form1ReadPort loop, which reads the bytes and
        /// pauses between chunks.
        /// </summary>
        public void Form1Open()
        {
            Close();
            serialPort.Open();
            if (serialPort.IsOpen)
            {
                Form1StartReading();
            }
            else
            {
                MessageBox.Show("串口打开失败！");
            }
        }
        #endregion

        #region 关闭端口
        /// <summary>
        /// Called both by callers and by worker threads on errors. A loop still running sees IsOpen
        /// false once the port is closed, and clearing the flags then ends it.
        /// </summary>
        public void Close()
        {
            serialPort.Close();
            StopReading();
            StopSending();
        }
        #endregion

        #region 写数据
        /// <summary>
        /// 打开端口发送数据
        /// </summary>
        /// <param name="buffer">要发送的数据缓存</param>
        /// <param name="offSet">发送数据的起始地址</param>
        /// <param name="count">发送数据的字节数</param>
        public void WritePort(byte[] buffer, int offSet, int count)
        {
            // Writes on the caller's thread and does nothing while the port is closed; exceptions
            // from Write reach the caller.
            if (IsOpen)
            {
                serialPort.Write(buffer, offSet, count);
            }
        }
        #endregion

        #region 读数据
        /// <summary>
        /// If bytes are waiting, pumps pending UI messages with DoEvents, reads them into a new
        /// array of that size and raises DataReceived on the calling thread. A timeout is ignored,
        /// and any other error closes the port.
        /// </summary>
        public void ReadPort(byte[] buffer)
        {
            if (serialPort.IsOpen)
            {
                try
                {
                    int bytes = serialPort.BytesToRead;
                    if (bytes > 0)
                    {
                        buffer = new byte[bytes];
                        Application.DoEvents();
                        serialPort.Read(buffer, 0, bytes);
                        if (DataReceived != null)
                            DataReceived(buffer);
                    }
                }
                catch (TimeoutException) { }
                catch (Exception) { Close(); }
            }
        }
        #endregion

    }
}
