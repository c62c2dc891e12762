/*
 * Shows networked units in a grid whose rows come from one static table keyed by MAC address, with
 * a single static lock around every read and write. On load the window lists local IPv4 addresses,
 * starts a VwUdpBroadcast listener on a background thread and starts a one-second timer that
 * rebinds the grid to a snapshot of the table. Rows are created by CheckNewUnit and filled by the
 * Save methods, which skip a MAC that has no row, so CheckNewUnit must run first. The Send button
 * sends the command text from the chosen adapter address, and closing the window stops the timer
 * and the listener.
 */
using System;
using System.Data;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace StatusViewer
{
	public class VwForm : Form
	{
		#region Member variables
		// One table for every VwForm: ParseReply makes a new VwForm for each reply.
		private static readonly object m_lock = new object();
		private static readonly DataTable m_units = NewTable();
		private VwUdpBroadcast m_udp = null;
		private DataGridView m_grid = new DataGridView();
		private ComboBox m_adapter = new ComboBox();
		private TextBox m_command = new TextBox();
		private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
		#endregion

		#region Constructor
		public VwForm()
		{
			Text = "StatusViewer";
			Width = 1000;
			m_grid.Dock = DockStyle.Fill;
			m_grid.ReadOnly = true;
			m_grid.AllowUserToAddRows = false;
			m_command.Width = 300;
			Button send = new Button();
			send.Text = "Send";
			send.Click += new EventHandler(Send_Click);
			FlowLayoutPanel bar = new FlowLayoutPanel();
			bar.Dock = DockStyle.Top;
			bar.AutoSize = true;
			bar.Controls.AddRange(new Control[] { m_adapter, m_command, send });
			Controls.Add(m_grid);
			Controls.Add(bar);
			m_timer.Interval = 1000;
			// The grid gets a fresh copy on each tick and never the shared table, so it shows
			// nothing until the first tick.
			m_timer.Tick += delegate { m_grid.DataSource = Units(); m_grid.AutoResizeColumns(); };
		}
		#endregion

		#region Unit table
		public static DataTable Units()
		{
			lock (m_lock)
			{
				// The copy is detached and taken under the lock, so callers can bind or read it
				// without locking.
				return m_units.Copy();
			}
		}

		public void CheckNewUnit(string macAddress)
		{
			lock (m_lock)
			{
				// A MAC that is already present is ignored; Rows.Add with one value fills only
				// MacAddress, the first column, and leaves the rest empty.
				if (m_units.Rows.Find(macAddress) == null)
					m_units.Rows.Add(macAddress);
			}
		}

		public void SaveUnit(string mode, string dhcp, string adapterIP, string ipAddress, string macAddress, string deviceName)
		{
			// LastSeen is stamped with local time on every save.
			Save(macAddress, "Mode,Dhcp,AdapterIP,IpAddress,DeviceName,LastSeen", mode, dhcp, adapterIP, ipAddress, deviceName, DateTime.Now);
		}

		public static void SaveColors(string macAddress, string currentColor, string colorRed, string colorGrn, string colorBlu)
		{
			Save(macAddress, "CurrentColor,ColorRed,ColorGrn,ColorBlu", currentColor, colorRed, colorGrn, colorBlu);
		}

		public static void SaveVersion(string macAddress, string version)
		{
			Save(macAddress, "Version", version);
		}

		private static void Save(string macAddress, string columns, params object[] values)
		{
			lock (m_lock)
			{
				DataRow row = m_units.Rows.Find(macAddress);
				string[] names = columns.Split(',');
				// Names pair with values by position, so their orders must match and there must be
				// at least one value per name; an unknown MAC stops the loop before any write.
				for (int i = 0; row != null && i < names.Length; i++)
					row[names[i]] = values[i];
			}
		}

		private static DataTable NewTable()
		{
			DataTable table = new DataTable("Units");
			foreach (string name in "MacAddress,DeviceName,IpAddress,AdapterIP,Dhcp,Mode,Version,CurrentColor,ColorRed,ColorGrn,ColorBlu".Split(','))
				table.Columns.Add(name);
			// LastSeen is the only typed column; all others hold strings.
			table.Columns.Add("LastSeen", typeof(DateTime));
			// The key is what lets Rows.Find work and makes adding a duplicate MAC fail.
			table.PrimaryKey = new DataColumn[] { table.Columns["MacAddress"] };
			return table;
		}
		#endregion

		#region Window
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// One entry per IPv4 address, so an adapter with two addresses appears twice.
			foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
				foreach (UnicastIPAddressInformation addr in nic.GetIPProperties().UnicastAddresses)
					if (addr.Address.AddressFamily == AddressFamily.InterNetwork)
						m_adapter.Items.Add(addr.Address.ToString());
			// Start blocks while it listens, so it runs on its own thread.
			m_udp = new VwUdpBroadcast();
			Thread listener = new Thread(m_udp.Start);
			// Background, so the blocked listener does not keep the process alive.
			listener.IsBackground = true;
			listener.Start();
			m_timer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			m_timer.Stop();
			m_udp.Stop();
			base.OnFormClosed(e);
		}

		private void Send_Click(object sender, EventArgs e)
		{
			IPAddress adapter;
			// Text that is not an address, such as "abc", fails TryParse and sends nothing with no
			// message; the message shows only when Send returns false.
			if (IPAddress.TryParse(m_adapter.Text, out adapter) && !m_udp.Send(adapter, m_command.Text))
				MessageBox.Show(this, "The command could not be sent from " + adapter + ".", Text);
		}
		#endregion
	}
}
