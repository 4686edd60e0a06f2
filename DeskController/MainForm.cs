using System;
using System.Drawing;
using System.Windows.Forms;

namespace DeskController
{
    /// <summary>
    /// Main window: the address that guests connect to, the LAN settings and the log.
    /// </summary>
    public class MainForm : Form
    {
        internal Setting setting = new Setting();
        internal Label lblAddress;
        internal CheckBox chkLan;
        internal NumericUpDown numPort;
        internal CheckBox chkLogOnly;
        internal TextBox txtLog;

        public MainForm()
        {
            setting.Load();
            Text = "DeskController";
            ClientSize = new Size(480, 360);

            lblAddress = new Label { Location = new Point(12, 12), AutoSize = true, Text = "Address: -" };
            chkLan = new CheckBox { Location = new Point(12, 40), AutoSize = true, Text = "Enable LAN", Checked = setting.EnableLan };
            Label lblPort = new Label { Location = new Point(130, 44), AutoSize = true, Text = "LAN port" };
            numPort = new NumericUpDown { Location = new Point(200, 40), Width = 80, Minimum = 1, Maximum = 65535, Value = setting.LanPort };
            chkLogOnly = new CheckBox { Location = new Point(300, 40), AutoSize = true, Text = "Log only", Checked = setting.LogOnly };
            txtLog = new TextBox { Location = new Point(12, 72), Size = new Size(456, 276), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            txtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

            // LAN changes take effect at the next start; LogOnly at once.
            chkLan.CheckedChanged += (s, e) => setting.EnableLan = chkLan.Checked;
            numPort.ValueChanged += (s, e) => setting.LanPort = (int)numPort.Value;
            chkLogOnly.CheckedChanged += (s, e) => setting.LogOnly = chkLogOnly.Checked;

            Controls.AddRange(new Control[] { lblAddress, chkLan, lblPort, numPort, chkLogOnly, txtLog });
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (setting.EnableLan)
                StartLan(setting.LanPort);
        }

        private void StartLan(int port)
        {
            TcpServer lan = new TcpServer();
            lan.GetAddress += addr => Ui(() => lblAddress.Text = "Address: " + addr + ":" + port);
            lan.CreateNetwork += OnCreateNetwork;
            lan.DisposeNetwork += s => Log("Disconnected");
            lan.NetworkError += (s, ex) => Log("Error: " + ex.Message);
            lan.Start(port);
        }

        private void OnCreateNetwork(NetworkServer sender, DcSocket sdata)
        {
            Log("Connected: " + sdata.RemoteAddress);
            ControllerNetwork cn = new ControllerNetwork(sender, sdata, setting);
            cn.Message += (ntype, message) => Log(ntype + ": " + message);
            cn.Start();
        }

        private void Log(string message)
        {
            Ui(() => txtLog.AppendText(DateTime.Now.ToString("HH:mm:ss ") + message + Environment.NewLine));
        }

        private void Ui(Action a)
        {
            if (InvokeRequired)
                BeginInvoke(a);
            else
                a();
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            setting.Save();
            base.OnFormClosed(e);
        }
    }
}
