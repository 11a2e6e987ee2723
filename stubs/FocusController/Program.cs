// Stand-in for the autofocus / Z-stage controller, which these machines lack.
// It speaks UTFocus's protocol on standard input and output: commands end with CR,
// each reply is one line ended by CR LF. Usage: FocusController.exe [focus position]
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace DRAVALIN.Stub
{
    public class FocusController
    {
        private const int FOCUS_STEP = 10;

        private int m_Z;
        private int m_P;
        private int m_FarLimit;
        private int m_NearLimit;
        private int m_FocusPosition;
        private bool m_Focusing;
        private Dictionary<string, string> m_Camera = new Dictionary<string, string>();
        private Stream m_Out = Console.OpenStandardOutput();

        public static void Main(string[] aArgs)
        {
            FocusController pController = new FocusController();
            pController.m_FocusPosition = aArgs.Length > 0 ? int.Parse(aArgs[0]) : 0;
            pController.Run();
        }

        private void Run()
        {
            Timer pFocusTimer = new Timer(OnFocusTick, null, 100, 100);
            Stream pIn = Console.OpenStandardInput();
            StringBuilder strCommand = new StringBuilder();
            int iRead;
            while ((iRead = pIn.ReadByte()) >= 0)
            {
                if (iRead != '\r')
                {
                    strCommand.Append((char)iRead);
                    continue;
                }
                lock (this)
                {
                    Reply(Execute(strCommand.ToString().Trim('\n')));
                }
                strCommand.Clear();
            }
            pFocusTimer.Dispose();
        }

        private string Execute(string aCommand)
        {
            string[] strParts = aCommand.Split(':');
            int iValue = 0;
            if (strParts.Length > 2 || (strParts.Length == 2 && !int.TryParse(strParts[1], out iValue)))
                return "ER";

            if (aCommand == "MGO")
                return m_Z.ToString();

            switch (strParts[0])
            {
                case "RVR": return "AFC stand-in 1.0";
                case "IRT": m_Z = 0; return "RP";
                case "MGO": m_Z = iValue; break;
                case "MFS": m_Z += iValue; break;
                case "MNS": m_Z -= iValue; break;
                case "MFP": m_FarLimit = iValue; break;
                case "MNP": m_NearLimit = iValue; break;
                case "PFS": m_P += iValue; break;
                case "PNS": m_P -= iValue; break;
                case "GN":
                case "EV":
                case "SST":
                case "AFM":
                case "FD":
                case "ECPA": m_Camera[strParts[0]] = strParts.Length == 2 ? strParts[1] : "1"; break;
                case "FC0": m_Focusing = true; return null;
                case "Q": m_Focusing = false; break;
                default: return "ER";
            }
            return "OK";
        }

        private void OnFocusTick(object aState)
        {
            lock (this)
            {
                if (!m_Focusing)
                    return;
                if (m_Z == m_FocusPosition)
                {
                    Reply("J");
                    return;
                }
                int iStep = Math.Min(FOCUS_STEP, Math.Abs(m_FocusPosition - m_Z));
                m_Z += m_FocusPosition > m_Z ? iStep : -iStep;
                Reply(m_Z.ToString());
            }
        }

        private void Reply(string aReply)
        {
            if (null == aReply)
                return;
            byte[] pBytes = Encoding.ASCII.GetBytes(aReply + "\r\n");
            m_Out.Write(pBytes, 0, pBytes.Length);
            m_Out.Flush();
        }
    }
}
