/*
 * Wraps a SerialPort for line-based replies. Open starts a background thread that reads with a 50
 * ms port timeout, splits the text at CR into lines and hands each line to OnResponse. Send
 * records the time and sets a waiting flag. The reader clears the flag on any reply line; if a
 * read times out ReadTimeOut ms or more after the send while the flag is still set, it clears the
 * flag and calls OnTimeOut. Callback exceptions are logged and do not reach the reader thread.
 * Close closes the port, and the reader's catch-all then ends its loop.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using UT.Diagnostics;

namespace UT.Connect
{
    // An RS232 line: each reply line (ended by CR, maybe CR LF) goes to OnResponse,
    // and OnTimeOut tells when no reply came within ReadTimeOut ms after a Send.
    public class UTRS232 : IDisposable
    {
        public delegate void DelegateOnMessage(string aMessage);

        /// <summary>
        /// Besides the port's read timeout, this is the step of the reply-timeout check, so
        /// OnTimeOut can come up to about 50 ms after ReadTimeOut has passed.
        /// </summary>
        private const int POLL_TIME = 50;

        private SerialPort m_Port;
        private Thread m_ReadThread;
        /// <summary>
        /// In milliseconds, default 1000; kept apart from the port's ReadTimeout, which stays at
        /// POLL_TIME.
        /// </summary>
        private int m_ReadTimeOut;
        private int m_SendTime;
        /// <summary>
        /// Volatile because Send sets it on the caller's thread while the reader thread reads and
        /// clears it.
        /// </summary>
        private volatile bool m_WaitReply;
        private DelegateOnMessage m_OnResponse;
        private DelegateOnMessage m_OnTimeOut;

        public UTRS232()
        {
            m_Port = new SerialPort();
            // The short timeout makes Read return regularly, so the loop gets a chance to check
            // for a missing reply.
            m_Port.ReadTimeout = POLL_TIME;
            m_ReadTimeOut = 1000;
        }

        #region Attribute
        public string PortName { get { return m_Port.PortName; } set { m_Port.PortName = value; } }
        public int BaudRate { get { return m_Port.BaudRate; } set { m_Port.BaudRate = value; } }
        public Parity Parity { get { return m_Port.Parity; } set { m_Port.Parity = value; } }
        public int DataBits { get { return m_Port.DataBits; } set { m_Port.DataBits = value; } }
        public StopBits StopBits { get { return m_Port.StopBits; } set { m_Port.StopBits = value; } }
        public bool DtrEnable { get { return m_Port.DtrEnable; } set { m_Port.DtrEnable = value; } }
        public bool RtsEnable { get { return m_Port.RtsEnable; } set { m_Port.RtsEnable = value; } }
        public int ReadTimeOut { get { return m_ReadTimeOut; } set { m_ReadTimeOut = value; } }
        public bool IsOpen { get { return m_Port.IsOpen; } }

        public DelegateOnMessage OnResponse
        {
            set { m_OnResponse = value; }
        }

        public DelegateOnMessage OnTimeOut
        {
            set { m_OnTimeOut = value; }
        }
        #endregion

        public void Open()
        {
            m_Port.Open();
            // Clears a flag that may still be set from before a Close, so no timeout fires for a
            // send from the earlier session.
            m_WaitReply = false;
            m_ReadThread = new Thread(ReadLoop);
            m_ReadThread.IsBackground = true;
            m_ReadThread.Start();
        }

        public void Close()
        {
            if (m_Port.IsOpen)
                m_Port.Close();

            // Join is skipped when Close runs on the reader thread itself, e.g. from inside a
            // callback, since the thread would wait for itself forever.
            if (null != m_ReadThread && Thread.CurrentThread != m_ReadThread)
                m_ReadThread.Join();
            m_ReadThread = null;
        }

        public void Clear()
        {
            m_Port.DiscardInBuffer();
            m_Port.DiscardOutBuffer();
        }

        public void Send(string aCommand)
        {
            m_SendTime = Environment.TickCount;
            // The flag is set before writing; set after, a fast reply could clear it first and
            // then a false timeout would follow.
            m_WaitReply = true;
            m_Port.Write(aCommand);
        }

        public void Dispose()
        {
            Close();
            m_Port.Dispose();
        }

        private void ReadLoop()
        {
            byte[] pBuffer = new byte[256];
            StringBuilder strLine = new StringBuilder();

            while (true)
            {
                int iCount = 0;
                try
                {
                    iCount = m_Port.Read(pBuffer, 0, pBuffer.Length);
                }
                catch (TimeoutException)
                {
                    // For example, with ReadTimeOut 300 and a send at tick 10000, the first
                    // timed-out read at tick 10300 or later reports once; clearing the flag stops
                    // further reports until the next Send.
                    if (m_WaitReply && Environment.TickCount - m_SendTime >= m_ReadTimeOut)
                    {
                        m_WaitReply = false;
                        Notify(m_OnTimeOut, string.Format("{0}: no reply within {1} ms", m_Port.PortName, m_ReadTimeOut));
                    }
                }
                catch (Exception)
                {
                    // the port was closed
                    return;
                }

                // After a timeout iCount is 0, so nothing is decoded; a line split across two
                // reads carries over in strLine.
                foreach (char cRead in m_Port.Encoding.GetString(pBuffer, 0, iCount))
                {
                    // CR ends a line and LF is dropped, so "10\r\n0\r\n" gives "10" then "0"; a CR
                    // with nothing collected, as in "\r\n\r", yields no line.
                    if (cRead == '\r' && strLine.Length > 0)
                    {
                        // Any reply line ends the wait, even one not caused by the last Send.
                        m_WaitReply = false;
                        Notify(m_OnResponse, strLine.ToString());
                        strLine.Clear();
                    }
                    else if (cRead != '\r' && cRead != '\n')
                        strLine.Append(cRead);
                }
            }
        }

        private void Notify(DelegateOnMessage pCallback, string aMessage)
        {
            try
            {
                if (null != pCallback)
                    pCallback(aMessage);
            }
            catch (Exception ex)
            {
                // A throwing callback is logged as ERROR instead of ending the reader thread.
                UtLogHandler.Instance().HandleLog(LOG_TYPE.ERROR, new UtException(ex.GetBaseException().ToString()));
            }
        }
    }
}
