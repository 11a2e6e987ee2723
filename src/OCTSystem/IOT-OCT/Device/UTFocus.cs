/*
 * Drives a focus controller over a serial port, configured from a SpecificAtt XML element that is
 * read into fields, applied to a UTRS232 port by Initiate and opened by Connect. Each command
 * method checks that the port is open, clears m_ReponseDone, sometimes sets a read mode in
 * m_TextRead, and sends a text command. Replies come back through HandleOnResponse, which reads
 * them according to that mode. It updates the version, Z position, home and focus state, echoes
 * the text to the setting form and forwards it to OnResponse. The expected order is construction
 * (which loads settings), then Initiate, then Connect, then commands.
 */
using System;
using System.Linq;
using System.Threading;
using System.IO.Ports;
using System.Xml;
using System.Xml.Linq;
using UT.CommonUtility;
using UT.Diagnostics;
using UT.Connect;

namespace DRAVALIN.Device
{
    public class UTFocus :UTBaseDevice
    {
        /// <summary>
        /// Callback shapes for received text; OnReadData and OnGetResult use the first, OnResponse
        /// and OnShowMessage use the second.
        /// </summary>
        public delegate void DelegateOnReadData(string aMessage);
        public delegate void DelegateOnNotify(string aMessage);

        /// <summary>
        /// Attribute names used in three places: as keys for GetParameter/SetParameter, and as the
        /// XML attribute names read by LoadSpecificAttribute and written by
        /// UpdateSpecificAttribute.
        /// </summary>
        private readonly string ELEMENT_SPECIFICATT_COMPORT = "COMPort";
        private readonly string ELEMENT_SPECIFICATT_BAUDRATE = "BaudRate";
        private readonly string ELEMENT_SPECIFICATT_PARITY = "Parity";
        private readonly string ELEMENT_SPECIFICATT_DATABITS = "DataBits";
        private readonly string ELEMENT_SPECIFICATT_STOPBITS = "StopBits";
        private readonly string ELEMENT_SPECIFICATT_READTIMEOUT = "ReadTimeout";

        /// <summary>
        /// Command texts. Entries ending in "\r" are sent as they are. The rest are prefixes that
        /// the command methods complete with a value and a trailing "\r", usually as ":value".
        /// strDown and strUp already end in a colon, so ZMove appends only the number to them.
        /// </summary>
        private string strAF = "RVR\r";
        private string strZero = "IRT\r";
        private string strZBAR = "MGO";
        private string strSetFSP = "MFP";
        private string strSetNSP = "MNP";
        private string strFocus = "FC0\r";
        private string strDown = "MNS:";
        private string strUp = "MFS:";
        private string strPDown = "PNS";
        private string strPUp = "PFS";
        private string strSetGain = "GN";
        private string strSetExpTime = "EV";
        private string strSetScanTime = "SST";
        private string strSetBinary = "BDP\r";
        private string strFullFrame = "FD\r";
        private string strPatternPos = "PGO";
        private string strAFM = "AFM";
        private string strFocusEnd = "Q\r";
        private string strSetX2 = "ECPA\r";

        /// <summary>
        /// When true, the next timeout is swallowed without logging or notifying, and the flag
        /// resets to false.
        /// </summary>
        private bool m_bSkipTimeOut;
        /// <summary>
        /// Cleared by every command before sending and set by HandleOnResponse once any reply
        /// arrives.
        /// </summary>
        private bool m_ReponseDone;
        private bool m_FocusOK;
        private bool m_HomeReady;
        private string m_Version;
        private string m_PortName;
        private int m_BaudRate;
        private int m_Parity;
        private int m_DataBits;
        private int m_StopBits;
        private int m_ReadTimeout;
        /// <summary>
        /// Read mode for the next reply: 1 after GetVersion, 3 after GetZPosition, otherwise 0.
        /// HandleOnResponse resets it to 0 after every reply, so a mode applies to one reply only.
        /// </summary>
        private int m_TextRead;
        /// <summary>
        /// Last Z position parsed from a mode-3 reply.
        /// </summary>
        private int m_Plus;
        /// <summary>
        /// Counts consecutive replies containing "J" since ZFocus; FocusOK becomes true once it
        /// reaches 5.
        /// </summary>
        private int m_JCount;

        private UTRS232 m_SerialPort;
        private DelegateOnReadData m_DelegateOnReadData;
        private DelegateOnReadData m_DelegateOnGetResult;
        private DelegateOnNotify m_OnResponse;
        private DelegateOnNotify m_OnShowMessage;

        #region UI Attribute

        /// <summary>
        /// Setup UI bound to this device. It receives echoed replies and positions, and SaveSetting
        /// is wired to its apply action.
        /// </summary>
        private UTFocusSettingForm m_SettingForm;

        #endregion

        #region Basic Attribute

        /// <summary>
        /// Backing value for ReadData; the constructor sets it to an empty string.
        /// </summary>
        protected string m_ReadData;

        public virtual string ReadData { get { return m_ReadData; } }

        public virtual DelegateOnNotify OnResponse
        {
            set { m_OnResponse = value; }
        }

        public virtual DelegateOnNotify OnShowMessage
        {
            set { m_OnShowMessage = value; }
        }
        #endregion

        /// <summary>
        /// Sets serial defaults (COM3, 115200 baud, no parity, 8 data bits, one stop bit, 1000 ms
        /// timeout). It creates the port and form, then calls LoadSetting last so that stored
        /// values override the defaults and the form shows them.
        /// </summary>
        public UTFocus()
            : base()
        {
            //reset local field
            m_bSkipTimeOut = false;
            m_ReponseDone = false;
            m_HomeReady = false;
            m_Version = "N/A";
            m_PortName = "COM3";
            m_BaudRate = 115200;
            // Parity and stop bits are kept as ints of the System.IO.Ports enums; the stop-bit
            // value 1 casts back to StopBits.One.
            m_Parity = (int)Parity.None;
            m_DataBits = 8;
            m_StopBits = 1;
            m_ReadTimeout = 1000;

            m_DelegateOnReadData = null;
            m_OnResponse = null;
            m_OnShowMessage = null;
            m_ReadData = "";

            m_SerialPort = new UTRS232();

            m_SettingForm = new UTFocusSettingForm(this);
            m_SettingForm.OnApplySetting = new UTFocusSettingForm.DelegateOnApplySetting(SaveSetting);

            LoadSetting();
        }
        /// <summary>
        /// The finalizer reuses Dispose. Dispose nulls m_SerialPort, so a later call skips the port
        /// cleanup and goes only to base.Dispose.
        /// </summary>
        ~UTFocus()
        {
            Dispose();
        }

        /// <summary>
        /// Closes the port before disposing it. The setting form is disposed and released only
        /// inside the non-null port branch.
        /// </summary>
        public override void Dispose()
        {
            if (null != m_SerialPort)
            {
                m_SerialPort.Close();

                if (null != m_SettingForm)
                {
                    m_SettingForm.Dispose();
                }
                m_SettingForm = null;

                m_SerialPort.Dispose();
                m_SerialPort = null;
            }
            
            base.Dispose();
        }

        /// <summary>
        /// Copies the stored fields into the port and attaches the response and timeout callbacks;
        /// only this method attaches those callbacks, so replies reach HandleOnResponse only after
        /// it has run. It does not open the port. The result is that of base.Initiate, and a
        /// failure is logged as a warning and shown through OnShowMessage.
        /// </summary>
        public override bool Initiate()
        {
            bool bRet = false;

            // Recreates the port if Dispose released it, so Initiate can be called again after
            // disposal.
            if (null == m_SerialPort)
                m_SerialPort = new UTRS232();

            if (null != m_SerialPort)
            {
                m_SerialPort.PortName = m_PortName;
                m_SerialPort.BaudRate = m_BaudRate;
                m_SerialPort.Parity = (Parity)m_Parity;
                m_SerialPort.DataBits = m_DataBits;
                m_SerialPort.StopBits = (StopBits)m_StopBits;
                m_SerialPort.ReadTimeOut = m_ReadTimeout;
                m_SerialPort.OnResponse = HandleOnResponse;
                m_SerialPort.OnTimeOut = HandleOnTimeOut;
                m_SerialPort.DtrEnable = true;
                m_SerialPort.RtsEnable = true;

                bRet = base.Initiate();

                if (!bRet)
                {
                    UtLogHandler.Instance().HandleWarning(new UtException("Reader initial fail"));
                    if (null != m_OnShowMessage)
                        m_OnShowMessage("Reader initial fail");
                }
            }

            return bRet;
        }

        #region iRS232 Members

        /// <summary>
        /// Returns a stored field for each of the six known keys and true. Any other key is passed
        /// to the base class. The values come from the fields, not from the live port.
        /// </summary>
        public override bool GetParameter(string aParameter, ref object aValue)
        {
            //////////Handle Specific Attribute id/////////
            if (aParameter == ELEMENT_SPECIFICATT_COMPORT)
            {
                aValue = m_PortName;
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_BAUDRATE)
            {
                aValue = m_BaudRate;
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_PARITY)
            {
                aValue = m_Parity;
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_DATABITS)
            {
                aValue = m_DataBits;
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_STOPBITS)
            {
                aValue = m_StopBits;
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_READTIMEOUT)
            {
                aValue = m_ReadTimeout;
                return true;
            }

            return base.GetParameter(aParameter, ref aValue);
        }

        /// <summary>
        /// Converts and stores the value in a field for the six known keys and passes other keys to
        /// the base class. The live port is not touched, so a change takes effect at the next
        /// Initiate. Convert.ToInt32 throws on a value it cannot convert, for example the text
        /// "abc" for BaudRate.
        /// </summary>
        public override bool SetParameter(string aParameter, object aValue)
        {
            if (aParameter == ELEMENT_SPECIFICATT_COMPORT)
            {
                m_PortName = Convert.ToString(aValue);
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_BAUDRATE)
            {
                m_BaudRate = Convert.ToInt32(aValue);
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_PARITY)
            {
                m_Parity = Convert.ToInt32(aValue);
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_DATABITS)
            {
                m_DataBits = Convert.ToInt32(aValue);
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_STOPBITS)
            {
                m_StopBits = Convert.ToInt32(aValue);
                return true;
            }

            if (aParameter == ELEMENT_SPECIFICATT_READTIMEOUT)
            {
                m_ReadTimeout = Convert.ToInt32(aValue);
                return true;
            }

            return base.SetParameter(aParameter, aValue);
        }
        #endregion

        #region Thread Control
        public bool FocusOK { get { return m_FocusOK; } }
        public bool HomeReady { get { return m_HomeReady; } }

        public string Version { get { return m_Version; } }
        /// <summary>
        /// Returns true at once if the port is already open, without clearing it. Otherwise it
        /// opens the port, clears pending data and switches the form to match the result. An
        /// exception from Open is logged as a warning, and false is returned.
        /// </summary>
        public virtual bool Connect()
        {
            bool bRet = false;

            if (m_SerialPort != null)
            {
                if (m_SerialPort.IsOpen)
                    bRet = true;
                else
                {
                    try
                    {
                        m_SerialPort.Open();
                        Clear();
                            
                        bRet = m_SerialPort.IsOpen;
                        m_SettingForm.SwitchUI(bRet);
                    }
                    catch (Exception ex)
                    {
                        UtLogHandler.Instance().HandleWarning(new UtException(ex.GetBaseException().ToString()));
                    }
                }
            }

            return bRet;
        }

        /// <summary>
        /// Does nothing unless the port exists and is open; after closing, the form is switched
        /// back to its disconnected state.
        /// </summary>
        public virtual void DisConnect()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_SerialPort.Close();
                m_SettingForm.SwitchUI(false);
            }
        }

        public virtual void Clear()
        {
            if (null != m_SerialPort)
            {
                m_SerialPort.Clear();
            }
        }
        #endregion

        #region UI Control
        /// <summary>
        /// The UI properties below read from the live port but write to both the port and the
        /// stored field, so a value set here is also saved by SaveSetting. The getters match the
        /// fields only after Initiate or a setter has run.
        /// </summary>
        public string PortName
        {
            get { return m_SerialPort.PortName; }
            set
            {
                m_SerialPort.PortName = value;
                m_PortName = value;
            }
        }

        public int BaudRate
        {
            get { return m_SerialPort.BaudRate; }
            set
            {
                m_SerialPort.BaudRate = value;
                m_BaudRate = value;
            }
        }

        /// <summary>
        /// The enum is stored as its int value, for example Parity.None as 0, to match the XML
        /// format.
        /// </summary>
        public Parity Parity
        {
            get { return m_SerialPort.Parity; }
            set
            {
                m_SerialPort.Parity = value;
                m_Parity = (int)value;
            }
        }

        public int DataBits
        {
            get { return m_SerialPort.DataBits; }
            set
            {
                m_SerialPort.DataBits = value;
                m_DataBits = value;
            }
        }

        public StopBits StopBits
        {
            get { return m_SerialPort.StopBits; }
            set
            {
                m_SerialPort.StopBits = value;
                m_StopBits = (int)value;
            }
        }


        public int ReadTimeOut
        {
            get { return m_SerialPort.ReadTimeOut; }
            set
            {
                m_SerialPort.ReadTimeOut = value;
                m_ReadTimeout = value;
            }
        }

        /// <summary>
        /// Dereferences m_SerialPort directly, so it throws once Dispose has released the port.
        /// </summary>
        public bool IsOpen
        {
            get { return m_SerialPort.IsOpen; }
        }

        public DelegateOnReadData OnReadData
        {
            set { m_DelegateOnReadData = value; }
        }

        public DelegateOnReadData OnGetResult
        {
            set { m_DelegateOnGetResult = value; }
        }

        #endregion

        public int ReadMode { get { return m_TextRead; } }
        /// <summary>
        /// m_Element comes from the base class and may be an XmlElement or an XElement; each form
        /// is searched for a SpecificAtt child. If no such child exists, the overloads return false
        /// and the fields keep their values. The form is refreshed in every case.
        /// </summary>
        public void LoadSetting()
        {
            if (null != m_Element)
            {
                XmlElement xmlEle = m_Element as XmlElement;
                if (null != xmlEle)
                {
                    LoadSpecificAttribute(xmlEle.SelectSingleNode("SpecificAtt") as XmlElement);
                }
                else
                {
                    XElement xEle = m_Element as XElement;
                    if (null != xEle)
                    {
                        LoadSpecificAttribute(xEle.Element("SpecificAtt"));
                    }
                }
            }

            if (null != m_SettingForm)
            {
                m_SettingForm.RefleshParameter();
            }
        }

        /// <summary>
        /// The form is asked to collect its parameters first, and then the fields are written into
        /// the SpecificAtt child of whichever XML form m_Element holds. If that child is missing,
        /// nothing is written.
        /// </summary>
        public void SaveSetting()
        {
            if (null != m_SettingForm)
            {
                m_SettingForm.CollectionParameter();
            }

            if (null != m_Element)
            {
                XmlElement xmlEle = m_Element as XmlElement;
                if (null != xmlEle)
                {
                    xmlEle = xmlEle.SelectSingleNode("SpecificAtt") as XmlElement;
                    UpdateSpecificAttribute(xmlEle);
                }
                else
                {
                    XElement xEle = m_Element as XElement;
                    if (null != xEle)
                    {
                        UpdateSpecificAttribute(xEle.Element("SpecificAtt"));
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new form if Dispose has released the old one.
        /// </summary>
        public override iSetupForm GetSetupForm()
        {
            if (null == m_SettingForm)
                m_SettingForm = new UTFocusSettingForm(this);

            return m_SettingForm;
        }

        /// <summary>
        /// Mode 1 means the next reply is stored as Version only if it contains "AFC"; otherwise
        /// Version keeps its value ("N/A" at start).
        /// </summary>
        public void GetVersion()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_ReponseDone = false;
                m_TextRead = 1;
                m_SerialPort.Send(strAF);
            }
        }

        /// <summary>
        /// HomeReady is cleared here and is set again only by a later mode-0 reply containing "RP".
        /// </summary>
        public void SetHome()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_ReponseDone = false;
                m_HomeReady = false;
                m_SerialPort.Send(strZero);
            }
        }

        /// <summary>
        /// Sends strZBAR with no value, which yields "MGO\r". Mode 3 makes the next reply parse as
        /// an integer position.
        /// </summary>
        public void GetZPosition()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend = string.Format("{0}\r", strZBAR);
                m_TextRead = 3;
                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }

        /// <summary>
        /// With bRel true the up or down prefix is followed directly by the count: iPlus 100 with
        /// bUp gives "MFS:100\r", and with bUp false gives "MNS:100\r". With bRel false, bUp is
        /// ignored and iPlus 100 gives "MGO:100\r".
        /// </summary>
        public void ZMove(int iPlus, bool bRel, bool bUp)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend="";
                if (bRel)
                {
                    if (bUp)
                        strSend = string.Format("{0}{1}\r", strUp, iPlus);
                    else
                        strSend = string.Format("{0}{1}\r", strDown, iPlus);
                }
                else
                    strSend = string.Format("{0}:{1}\r", strZBAR, iPlus);
                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }
        /// <summary>
        /// iPlus 200 with bUp gives "MFP:200\r", otherwise "MNP:200\r".
        /// </summary>
        public void ZSearchLimit(int iPlus, bool bUp)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend = "";
                if (bUp)
                    strSend = string.Format("{0}:{1}\r", strSetFSP, iPlus);
                else
                    strSend = string.Format("{0}:{1}\r", strSetNSP, iPlus);
                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }
        /// <summary>
        /// Resets the J counter so that FocusOK needs five fresh consecutive "J" replies after this
        /// command.
        /// </summary>
        public void ZFocus()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_ReponseDone = false;
                m_JCount=0;
                m_SerialPort.Send(strFocus);
            }
        }
        public void ZFocusEnd()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_ReponseDone = false;
                m_SerialPort.Send(strFocusEnd);
            }
        }

        /// <summary>
        /// iPlus 50 with bUp gives "PFS:50\r", otherwise "PNS:50\r".
        /// </summary>
        public void PMove(int iPlus, bool bUp)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend = "";
                if (bUp)
                    strSend = string.Format("{0}:{1}\r", strPUp , iPlus);
                else
                    strSend = string.Format("{0}:{1}\r", strPDown , iPlus);

                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }


        /// <summary>
        /// iCCD 4 gives "GN:4\r"; SetExposure and SetFrame build "EV:n\r" and "SST:n\r" in the same
        /// way.
        /// </summary>
        public void SetGain(int iCCD)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend = string.Format("{0}:{1}\r", strSetGain, iCCD);
                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }

        }
        public void SetExposure(int iTime)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend = string.Format("{0}:{1}\r", strSetExpTime, iTime);
                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }

        public void SetFrame(int iTime)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend = string.Format("{0}:{1}\r", strSetScanTime, iTime);
                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }

        public void SetFullFrame()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_ReponseDone = false;
                m_SerialPort.Send(strFullFrame);

            }
        }

        /// <summary>
        /// bOneTime chooses the value 1 or 0, giving "AFM:1\r" or "AFM:0\r".
        /// </summary>
        public void SetFocusMode(bool bOneTime)
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                string strSend;
                if (bOneTime)
                    strSend = string.Format("{0}:{1}\r", strAFM, 1);
                else
                    strSend = string.Format("{0}:{1}\r", strAFM, 0);

                m_ReponseDone = false;
                m_SerialPort.Send(strSend);
            }
        }

        public void Set2X()
        {
            if (m_SerialPort != null && m_SerialPort.IsOpen)
            {
                m_ReponseDone = false;
                m_SerialPort.Send(strSetX2);
            }
        }


        /// <summary>
        /// Carriage returns and line feeds are stripped first, so mode checks, parsing and the
        /// echoed text all see bare content. The reply is read according to m_TextRead. After that
        /// the mode resets, m_ReponseDone is set and the text goes to the form and to OnResponse.
        /// </summary>
        private void HandleOnResponse(string aMessage)
        {
            aMessage = aMessage.Replace("\r", "");
            aMessage = aMessage.Replace("\n", "");
            if (m_TextRead == 1)
            {
                if (aMessage.Contains("AFC"))
                {
                    m_Version = aMessage;
                }
            }
            else if (m_TextRead == 2)
            {
            }
            else
            {
                if (m_TextRead == 3)
                {
                    // Convert.ToInt32 throws on a reply that is not an integer; in that case the
                    // mode reset, the echo and OnResponse below are not reached.
                    m_Plus = Convert.ToInt32(aMessage);
                    m_SettingForm.AddPlus(m_Plus);
                }
                else
                {
                    // In mode 0 FocusOK is cleared for every reply and set again only when the J
                    // count reaches 5. For example, six "J" replies in a row give counts 1 through
                    // 6, and FocusOK is true after the fifth and the sixth.
                    m_FocusOK = false;
                    // "RP" is tested before "J", so a reply containing both marks home and leaves
                    // the J count unchanged. Any reply containing neither resets the count to 0.
                    if (aMessage.Contains("RP"))
                        m_HomeReady = true;
                    else if (aMessage.Contains("J"))
                    {
                        m_JCount++;
                        if (m_JCount >= 5)
                            m_FocusOK = true;
                    }
                    else
                        m_JCount = 0;
                }
            }

            m_TextRead = 0;

            m_ReponseDone = true;
            m_SettingForm.AddText(aMessage);
            
            if (null != m_OnResponse)
                m_OnResponse(aMessage);
        }

        /// <summary>
        /// Unless one timeout is being skipped, it logs the event, sends "No Read" to OnResponse
        /// and passes the port's message to OnShowMessage.
        /// </summary>
        private void HandleOnTimeOut(string aMessage)
        {
            if (!m_bSkipTimeOut)
            {
                UtLogHandler.Instance().HandleMessage("time out");

                // Notify UI
                if (null != m_OnResponse)
                    m_OnResponse("No Read");

                // Show Message
                if (null != m_OnShowMessage)
                    m_OnShowMessage(aMessage);
            }
            else
            {
                m_bSkipTimeOut = false;
            }
        }

        #region Save & Load
        /// <summary>
        /// GetAttribute gives no number for a missing attribute, so Convert.ToInt32 throws. The
        /// exception is logged and false is returned. Fields assigned before the failing attribute
        /// keep their new values: a missing BaudRate leaves the new port name in place and the
        /// later fields unchanged.
        /// </summary>
        protected override bool LoadSpecificAttribute(XmlElement pXmlElement)
        {
            bool bRet = false;
            if (null != pXmlElement)
            {
                try
                {
                    m_PortName = pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_COMPORT);
                    m_BaudRate = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_BAUDRATE));
                    m_Parity = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_PARITY));
                    m_DataBits = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_DATABITS));
                    m_StopBits = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_STOPBITS));
                    m_ReadTimeout = Convert.ToInt32(pXmlElement.GetAttribute(ELEMENT_SPECIFICATT_READTIMEOUT));

                    bRet = true;
                }
                catch (Exception ex)
                {
                    UtLogHandler.Instance().HandleLog(LOG_TYPE.ERROR, new UtException(ex.GetBaseException().ToString()));
                }
            }

            return bRet;
        }

        /// <summary>
        /// Writes all six fields as text attributes, creating any that are absent, and returns
        /// false only for a null element.
        /// </summary>
        protected override bool UpdateSpecificAttribute(XmlElement pXmlElement)
        {
            bool bRet = false;
            if (null != pXmlElement)
            {
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_COMPORT, m_PortName);
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_BAUDRATE, m_BaudRate.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_PARITY, m_Parity.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_DATABITS, m_DataBits.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_STOPBITS, m_StopBits.ToString());
                pXmlElement.SetAttribute(ELEMENT_SPECIFICATT_READTIMEOUT, m_ReadTimeout.ToString());
                
                bRet = true;
            }
            return bRet;
        }

        /// <summary>
        /// A missing attribute makes Attribute return null, so reading .Value throws even for
        /// COMPort. As in the XmlElement overload, the exception is logged, false is returned and
        /// earlier fields stay updated.
        /// </summary>
        protected override bool LoadSpecificAttribute(XElement pXElement)
        {
            bool bRet = false;
            if (null != pXElement)
            {
                try
                {
                    m_PortName =  pXElement.Attribute(ELEMENT_SPECIFICATT_COMPORT).Value;
                    m_BaudRate = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_BAUDRATE).Value);
                    m_Parity = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_PARITY).Value);
                    m_DataBits = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_DATABITS).Value);
                    m_StopBits = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_STOPBITS).Value);
                    m_ReadTimeout = Convert.ToInt32(pXElement.Attribute(ELEMENT_SPECIFICATT_READTIMEOUT).Value);

                    bRet = true;
                }
                catch (Exception ex)
                {
                    UtLogHandler.Instance().HandleLog(LOG_TYPE.ERROR, new UtException(ex.GetBaseException().ToString()));
                }
            }

            return bRet;
        }

        /// <summary>
        /// SetAttributeValue adds each attribute if it is absent and replaces it if present; the
        /// int fields are written in XML number format.
        /// </summary>
        protected override bool UpdateSpecificAttribute(XElement pXElement)
        {
            bool bRet = false;
            if (null != pXElement)
            {
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_COMPORT, m_PortName);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_BAUDRATE, m_BaudRate);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_PARITY, m_Parity);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_DATABITS, m_DataBits);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_STOPBITS, m_StopBits);
                pXElement.SetAttributeValue(ELEMENT_SPECIFICATT_READTIMEOUT, m_ReadTimeout);

                bRet = true;
            }
            return bRet;
        }

        #endregion
    }
}
