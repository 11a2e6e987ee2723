/*
 * A WinForms setup form for a UTFocus serial line, with one field per entry of PARAMETERS, an
 * Apply button, a Z label and a log box. Parity and StopBits get combo boxes holding their enum
 * names; every other parameter gets a text box. RefleshParameter copies the device's values into
 * the fields through GetParameter, and CollectionParameter writes them back through SetParameter,
 * with combo boxes passed as their selected index. The Apply button only runs the OnApplySetting
 * delegate, so whoever sets it decides what applying means. AddText and AddPlus may be called from
 * any thread and move their work onto the form's thread.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using UT.CommonUtility;

namespace DRAVALIN.Device
{
    public class UTFocusSettingForm : Form, iSetupForm
    {
        public delegate void DelegateOnApplySetting();

        /// <summary>
        /// This order is the row order of the layout and the index order of m_Fields; each name
        /// also becomes the field control's Name and the parameter name passed to the device.
        /// </summary>
        private readonly string[] PARAMETERS = { "COMPort", "BaudRate", "Parity", "DataBits", "StopBits", "ReadTimeout" };

        private UTFocus m_Device;
        private DelegateOnApplySetting m_OnApplySetting;
        private Control[] m_Fields;
        private Button m_ApplyButton;
        private TextBox m_LogText;
        private Label m_PlusLabel;

        public DelegateOnApplySetting OnApplySetting
        {
            set { m_OnApplySetting = value; }
        }

        public UTFocusSettingForm(UTFocus pDevice)
        {
            m_Device = pDevice;
            Text = "UTFocus Setting";

            TableLayoutPanel pLayout = new TableLayoutPanel();
            pLayout.Dock = DockStyle.Fill;
            pLayout.ColumnCount = 2;
            m_Fields = new Control[PARAMETERS.Length];
            for (int i = 0; i < PARAMETERS.Length; i++)
            {
                if (PARAMETERS[i] == "Parity" || PARAMETERS[i] == "StopBits")
                {
                    ComboBox pCombo = new ComboBox();
                    pCombo.DropDownStyle = ComboBoxStyle.DropDownList;
                    // Enum.GetNames lists names in value order, and both Parity and StopBits run
                    // 0, 1, 2, … without gaps, so a selected index equals the enum value; for
                    // example, Even is index 2.
                    pCombo.Items.AddRange(Enum.GetNames(PARAMETERS[i] == "Parity" ? typeof(Parity) : typeof(StopBits)));
                    m_Fields[i] = pCombo;
                }
                else
                    m_Fields[i] = new TextBox();
                m_Fields[i].Name = PARAMETERS[i];
                m_Fields[i].Width = 180;
                // With two columns, each label and its field fill one row.
                pLayout.Controls.Add(new Label { Text = PARAMETERS[i], AutoSize = true });
                pLayout.Controls.Add(m_Fields[i]);
            }

            m_ApplyButton = new Button { Name = "Apply", Text = "Apply" };
            // When no OnApplySetting delegate has been set, clicking Apply does nothing.
            m_ApplyButton.Click += delegate
            {
                if (null != m_OnApplySetting)
                    m_OnApplySetting();
            };
            m_PlusLabel = new Label { AutoSize = true };
            pLayout.Controls.Add(m_ApplyButton);
            pLayout.Controls.Add(m_PlusLabel);

            m_LogText = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Height = 120, Dock = DockStyle.Fill };
            pLayout.Controls.Add(m_LogText);
            // The log box spans both columns below the rows of fields.
            pLayout.SetColumnSpan(m_LogText, 2);

            Controls.Add(pLayout);
            ClientSize = new System.Drawing.Size(320, 360);
        }

        public void RefleshParameter()
        {
            for (int i = 0; i < PARAMETERS.Length; i++)
            {
                object pValue = null;
                // The result is ignored: for an unknown name pValue stays null, and the lines
                // below turn it into SelectedIndex 0 or an empty text, because
                // Convert.ToInt32(null) is 0 and Convert.ToString(null) is "".
                m_Device.GetParameter(PARAMETERS[i], ref pValue);
                ComboBox pCombo = m_Fields[i] as ComboBox;
                if (null != pCombo)
                    pCombo.SelectedIndex = Convert.ToInt32(pValue);
                else
                    m_Fields[i].Text = Convert.ToString(pValue);
            }
        }

        public void CollectionParameter()
        {
            for (int i = 0; i < PARAMETERS.Length; i++)
            {
                ComboBox pCombo = m_Fields[i] as ComboBox;
                // Combo boxes send a boxed int index, text boxes their raw string; converting the
                // text is left to SetParameter.
                m_Device.SetParameter(PARAMETERS[i], null != pCombo ? (object)pCombo.SelectedIndex : m_Fields[i].Text);
            }
        }

        /// <summary>
        /// When bOpen is true, the fields and Apply are disabled; when it is false, they are
        /// enabled.
        /// </summary>
        public void SwitchUI(bool bOpen)
        {
            foreach (Control pField in m_Fields)
                pField.Enabled = !bOpen;
            m_ApplyButton.Enabled = !bOpen;
        }

        public void AddText(string aText)
        {
            // InvokeRequired is true on threads other than the form's; BeginInvoke queues the same
            // call to the form's thread and returns without waiting.
            if (InvokeRequired)
                BeginInvoke(new Action<string>(AddText), aText);
            else
                m_LogText.AppendText(aText + Environment.NewLine);
        }

        public void AddPlus(int iPlus)
        {
            if (InvokeRequired)
                BeginInvoke(new Action<int>(AddPlus), iPlus);
            else
                m_PlusLabel.Text = string.Format("Z: {0}", iPlus);
        }
    }
}
