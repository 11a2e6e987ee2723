using System.Windows.Forms;

namespace UT.CommonUtility
{
    // A device's setup form, as the host shows it
    public interface iSetupForm
    {
        /// <summary>
        /// Form.ShowDialog satisfies this and blocks until the form closes.
        /// </summary>
        DialogResult ShowDialog();
    }
}
