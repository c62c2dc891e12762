/*
 * Checks how ProcessResp parses unit replies into VwForm's static unit table, and its mode and
 * address helpers. Reply builds a 17-field reply with a fixed MAC prefix and a chosen last two
 * octets, and Unit finds the row by the uppercased MAC in a snapshot. The table is shared by every
 * test, so each test uses its own MAC suffixes.
 */
using System.Data;
using StatusViewer;
using Xunit;

// Each reply makes VwForms, and Mono's Windows Forms must not be started on two threads at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace StatusViewer.Tests
{
	public class ProcessRespTests
	{
		// A unit's reply: name<LS, DHCP, version, -, -, adapter IP, MAC, IP, -, red, green, blue, current, -, -, -, -
		internal static string Reply(string field0, string mac)
		{
			// Field 0 holds the name with its marker; the adapter IP in field 5 and the unit IP in
			// field 7 are zero-padded.
			return field0 + ",DHCP,2.1,x,x,192.168.001.005,00:14:c8:20:" + mac + ",010.000.000.020,x,10,20,30,3,x,x,x,x";
		}

		internal static DataRow Unit(string mac)
		{
			return VwForm.Units().Rows.Find("00:14:C8:20:" + mac);
		}

		[Fact]
		public void ParseReply_RecordsUnit()
		{
			Assert.True(new ProcessResp().ParseReply("ethernet", Reply("Lamp<LS", "aa:01")));
			DataRow row = Unit("AA:01");
			Assert.Equal(new object[] { "00:14:C8:20:AA:01", "Lamp", "10.0.0.20", "192.168.1.5", "DHCP", "ethernet", "2.1", "3", "10", "20", "30" },
				new object[] { row[0], row[1], row[2], row[3], row[4], row[5], row[6], row[7], row[8], row[9], row[10] });

			// A second reply for the same MAC updates the row, and a leading marker also works:
			// "<LSDesk" gives "Desk".
			Assert.True(new ProcessResp().ParseReply("serial", Reply("<LSDesk", "aa:01")));
			Assert.Equal("Desk", Unit("AA:01")["DeviceName"]);
		}

		[Fact]
		public void ParseReply_RejectsOtherReplies()
		{
			ProcessResp resp = new ProcessResp();
			// An 18th field, another MAC prefix and a missing marker are each rejected and leave
			// no row.
			Assert.False(resp.ParseReply("ethernet", Reply("Lamp<LS", "bb:01") + ",x"));
			Assert.False(resp.ParseReply("ethernet", Reply("Lamp<LS", "bb:02").Replace("00:14:c8:20", "00:14:c8:21")));
			Assert.False(resp.ParseReply("ethernet", Reply("Lamp", "bb:03")));
			Assert.Null(Unit("BB:01"));
			Assert.Null(Unit("BB:03"));
			Assert.Empty(VwForm.Units().Select("MacAddress LIKE '00:14:C8:21:*'"));
		}

		[Fact]
		public void GetIPMode()
		{
			ProcessResp resp = new ProcessResp();
			// STATIC gives 1, DHCP gives 2 and neither gives 0; "DHCP STATIC" gives 1.
			Assert.Equal(1, resp.GetIPMode("IP STATIC"));
			Assert.Equal(2, resp.GetIPMode("IP DHCP"));
			Assert.Equal(1, resp.GetIPMode("DHCP STATIC"));
			Assert.Equal(0, resp.GetIPMode("IP"));
		}

		[Fact]
		public void IpAddressFixZeros()
		{
			ProcessResp resp = new ProcessResp();
			// True pads each octet to three digits and false strips leading zeros, so "000"
			// becomes "0"; anything but four numeric octets gives "".
			Assert.Equal("192.168.001.005", resp.IpAddressFixZeros("192.168.1.5", true));
			Assert.Equal("10.0.0.20", resp.IpAddressFixZeros("010.000.000.020", false));
			foreach (string bad in new string[] { "", "1.2.3", "1.2.3.", "1.2.x.4" })
				Assert.Equal("", resp.IpAddressFixZeros(bad, false));
		}
	}
}
