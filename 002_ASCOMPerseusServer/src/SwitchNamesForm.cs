/*
 * A port-naming dialog built in code. It shows four label and text-box rows, filled from the names
 * of the shared controller's ports. Only the OK button's Click handler calls SaveNames, so Cancel,
 * Escape or closing the window saves nothing. Rows are 30 px apart: row i has its label at y = 15
 * + 30i and its box at y = 12 + 30i. The last box therefore sits at y = 102, above the buttons at
 * 135 in a 170 px client area.
 */
using System.Drawing;
using System.Windows.Forms;
using Jalrobex.PerseusInterfaces;

namespace ASCOM.PerseusServer
{
    /// <summary>
    /// The "StartNameForm" dialog: shows the four port names and, on OK, saves each one as the
    /// SetPortNName actions do (on the controller's port and in the server's settings).
    /// </summary>
    public class SwitchNamesForm : Form
    {
        private readonly TextBox[] names = new TextBox[4];

        public SwitchNamesForm()
        {
            Text = "Perseus Port Names";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(260, 170);
            // Ports are read once here to fill the boxes and read again when saving.
            Port[] ports = Ports();
            for (int i = 0; i < 4; i++)
            {
                Controls.Add(new Label { Text = "Port " + (i + 1), Location = new Point(12, 15 + 30 * i), AutoSize = true });
                names[i] = new TextBox { Name = "Port" + (i + 1) + "Name", Text = ports[i].Name, Location = new Point(70, 12 + 30 * i), Width = 175 };
                Controls.Add(names[i]);
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(89, 135) };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(170, 135) };
            // Runs on click, before ShowDialog returns.
            ok.Click += (s, e) => SaveNames();
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter acts as OK and saves; Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private static Port[] Ports()
        {
            var controller = SharedResources.myPerseusController;
            return new[] { controller.Port1, controller.Port2, controller.Port3, controller.Port4 };
        }

        private void SaveNames()
        {
            Port[] ports = Ports();
            for (int i = 0; i < 4; i++)
            {
                // Port.Name saves to the controller's settings itself; the next line writes the
                // same text into the server's own store.
                ports[i].Name = names[i].Text;
                Properties.Settings.Default["Port" + (i + 1) + "Name"] = names[i].Text;
            }
            // One save covers all four server names.
            Properties.Settings.Default.Save();
        }
    }
}
