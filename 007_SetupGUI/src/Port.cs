/*
 * Shows one port's calibration figures in two monospaced labels, one for the telescope and one for
 * the focuser. Each Update call stores a reading or a zero point and redraws only the label it
 * belongs to. Offsets are computed as reading minus zero point each time they are asked for, so
 * they always follow the latest values. Until a field is first updated it reads zero.
 */
using System.Drawing;
using System.Windows.Forms;

namespace SetupGUI
{
    /// <summary>
    /// The calibration panel of one port: the telescope's RA and Dec and the focuser's position,
    /// each against the port 1 zero point, and the offsets between them.
    /// </summary>
    public class Port : UserControl
    {
        /// <summary>
        /// The zero points are the port 1 readings; ra and dec are the latest telescope readings
        /// and feed the offsets below.
        /// </summary>
        private double raZeroPoint, decZeroPoint, ra, dec;
        private int focuserZeroPoint, focuserPosition;
        private readonly Label telescopeLabel = new Label();
        private readonly Label focuserLabel = new Label();

        public Port()
        {
            telescopeLabel.ForeColor = focuserLabel.ForeColor = Color.DarkGoldenrod;
            // A monospaced font keeps the fixed-width columns that ShowTelescope and ShowFocuser
            // build lined up.
            telescopeLabel.Font = focuserLabel.Font = new Font(FontFamily.GenericMonospace, 9F);
            telescopeLabel.Location = new Point(12, 12);
            telescopeLabel.Size = new Size(560, 100);
            focuserLabel.Location = new Point(12, 120);
            focuserLabel.Size = new Size(560, 90);
            Controls.Add(telescopeLabel);
            Controls.Add(focuserLabel);
        }

        public void UpdateTelescopeZeroPoint(double ra, double dec)
        {
            raZeroPoint = ra;
            decZeroPoint = dec;
            ShowTelescope();
        }

        public void UpdateTelescope(double ra, double dec)
        {
            this.ra = ra;
            this.dec = dec;
            ShowTelescope();
        }

        public void UpdateFocuserZeroPoint(int position)
        {
            focuserZeroPoint = position;
            ShowFocuser();
        }

        public void UpdateFocuser(int position)
        {
            focuserPosition = position;
            ShowFocuser();
        }

        public double GetRAOffset()
        {
            // For example, an RA of 5.25 h against a zero point of 5.0 h gives 0.25.
            return ra - raZeroPoint;
        }

        public double GetDecOffset()
        {
            return dec - decZeroPoint;
        }

        public int GetFocuserOffset()
        {
            // For example, a position of 26000 against a zero point of 25000 gives 1000.
            return focuserPosition - focuserZeroPoint;
        }

        private void ShowTelescope()
        {
            // {0,10:F5} right-aligns a value in 10 characters with five decimals, which keeps each
            // row under its header; \n breaks the Label's text into four rows.
            telescopeLabel.Text = string.Format("Telescope      RA (h)     Dec (deg)\nNow        {0,10:F5}  {1,12:F5}\nPort 1     {2,10:F5}  {3,12:F5}\nOffset     {4,10:F5}  {5,12:F5}",
                ra, dec, raZeroPoint, decZeroPoint, GetRAOffset(), GetDecOffset());
        }

        private void ShowFocuser()
        {
            focuserLabel.Text = string.Format("Focuser        Position\nNow        {0,10}\nPort 1     {1,10}\nOffset     {2,10}",
                focuserPosition, focuserZeroPoint, GetFocuserOffset());
        }
    }
}
