using System;
using System.Data;
using System.Windows.Forms;

namespace StatusViewer
{
	public class VwForm : Form
	{
		#region Member variables
		// One table for every VwForm: ParseReply makes a new VwForm for each reply.
		private static readonly object m_lock = new object();
		private static readonly DataTable m_units = NewTable();
		#endregion

		#region Constructor
		public VwForm()
		{
		}
		#endregion

		#region Unit table
		public static DataTable Units()
		{
			lock (m_lock)
			{
				return m_units.Copy();
			}
		}

		public void CheckNewUnit(string macAddress)
		{
			lock (m_lock)
			{
				if (m_units.Rows.Find(macAddress) == null)
					m_units.Rows.Add(macAddress);
			}
		}

		public void SaveUnit(string mode, string dhcp, string adapterIP, string ipAddress, string macAddress, string deviceName)
		{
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
				for (int i = 0; row != null && i < names.Length; i++)
					row[names[i]] = values[i];
			}
		}

		private static DataTable NewTable()
		{
			DataTable table = new DataTable("Units");
			foreach (string name in "MacAddress,DeviceName,IpAddress,AdapterIP,Dhcp,Mode,Version,CurrentColor,ColorRed,ColorGrn,ColorBlu".Split(','))
				table.Columns.Add(name);
			table.Columns.Add("LastSeen", typeof(DateTime));
			table.PrimaryKey = new DataColumn[] { table.Columns["MacAddress"] };
			return table;
		}
		#endregion
	}
}
