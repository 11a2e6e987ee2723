/*
 * Tests UTFocus's settings without opening a serial line. They cover the creator lookup, loading
 * the six serial parameters from either an XElement or an XmlElement, GetParameter and
 * SetParameter, and the setup form's round trip through Apply into the element. They also check
 * that a value that doesn't parse logs an error.
 */
using System.IO.Ports;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using DRAVALIN.Device;
using Xunit;

namespace DRAVALIN.Device.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Reparses the same XML as an XmlElement, so each theory runs once with each element kind
        /// that UTBaseDevice accepts.
        /// </summary>
        private static object AsXmlElement(XElement pXElement)
        {
            XmlDocument pDocument = new XmlDocument();
            pDocument.LoadXml(pXElement.ToString());
            return pDocument.DocumentElement;
        }

        private static object Get(UTFocus pDevice, string aParameter)
        {
            object pValue = null;
            // Get fails the test whenever the device reports the name as unknown.
            Assert.True(pDevice.GetParameter(aParameter, ref pValue));
            return pValue;
        }

        [Fact]
        public void CreatorFoundByGuidGivesUTFocus()
        {
            // A null element is expected still to give a device.
            using (Host pHost = new Host(null))
            {
                Assert.IsType<UTFocus>(pHost.Device);
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SettingsLoadFromTheElement(bool bXmlElement)
        {
            XElement pXElement = Host.Settings("/dev/ttyS7", "9600", 250);
            using (Host pHost = new Host(bXmlElement ? AsXmlElement(pXElement) : pXElement))
            {
                Assert.Equal("/dev/ttyS7", Get(pHost.Device, "COMPort"));
                // Values come back typed: BaudRate as the int 9600 rather than a string, and
                // Parity and StopBits as their numbers, where 0 is None and 1 is One.
                Assert.Equal(9600, Get(pHost.Device, "BaudRate"));
                Assert.Equal(0, Get(pHost.Device, "Parity"));
                Assert.Equal(8, Get(pHost.Device, "DataBits"));
                Assert.Equal(1, Get(pHost.Device, "StopBits"));
                Assert.Equal(250, Get(pHost.Device, "ReadTimeout"));

                object pValue = null;
                Assert.False(pHost.Device.GetParameter("Speed", ref pValue));
            }
        }

        [Fact]
        public void SetParameterChangesGetParameter()
        {
            using (Host pHost = new Host(null))
            {
                // A string value is expected to be accepted and read back as the int 19200.
                Assert.True(pHost.Device.SetParameter("BaudRate", "19200"));
                Assert.Equal(19200, Get(pHost.Device, "BaudRate"));
                // The ReadTimeOut property and the "ReadTimeout" parameter are expected to be the
                // same value.
                pHost.Device.ReadTimeOut = 250;
                Assert.Equal(250, Get(pHost.Device, "ReadTimeout"));
                Assert.False(pHost.Device.SetParameter("Speed", 1));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SetupFormShowsSettingsAndApplyStoresThem(bool bXmlElement)
        {
            object pElement = bXmlElement ? AsXmlElement(Host.Settings("/dev/ttyS7")) : Host.Settings("/dev/ttyS7");
            using (Host pHost = new Host(pElement))
            {
                // Fields are found by their Name, which the form sets to the parameter name.
                Form pForm = (Form)pHost.Device.GetSetupForm();
                pForm.Show();
                Assert.Equal("/dev/ttyS7", pForm.Controls.Find("COMPort", true)[0].Text);
                // Parity 0 shows as "None" because index 0 of the combo is the first Parity name.
                Assert.Equal("None", pForm.Controls.Find("Parity", true)[0].Text);

                pForm.Controls.Find("BaudRate", true)[0].Text = "38400";
                ((ComboBox)pForm.Controls.Find("Parity", true)[0]).SelectedIndex = (int)Parity.Even;
                ((Button)pForm.Controls.Find("Apply", true)[0]).PerformClick();
                pForm.Hide();
            }

            // Only the element object survives the first host, so Apply must have written the new
            // values into it.
            string strSaved = bXmlElement ? ((XmlElement)pElement).OuterXml : pElement.ToString();
            Assert.Contains("BaudRate=\"38400\"", strSaved);
            // A fresh host loads from the same element, so the values must survive the round trip.
            using (Host pHost = new Host(pElement))
            {
                Assert.Equal(38400, Get(pHost.Device, "BaudRate"));
                // Even is combo index 2, which is also its enum value.
                Assert.Equal((int)Parity.Even, Get(pHost.Device, "Parity"));
            }
        }

        [Fact]
        public void BadValueLogsError()
        {
            // "fast" can't be a baud rate; loading it is expected to log an error rather than
            // throw out of the constructor.
            string strLog = Host.CaptureLog(() => new Host(Host.Settings("/dev/ttyS7", "fast")).Dispose());
            Assert.Contains("[ERROR]", strLog);
        }
    }
}
