/*
 * Exercises VwUdpBroadcast over loopback: a listener thread records replies sent to port 31935
 * into the shared unit table, Send delivers a command to port 31936, and Stop makes Start return
 * so the same object can start again. Recorded sends a reply and polls the table, while
 * SendAndReceive plays a unit by binding 31936 itself.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using StatusViewer;
using Xunit;

namespace StatusViewer.Tests
{
	// Run inside a private network namespace: these send to 127.0.0.1 and broadcast.
	public class VwUdpBroadcastTests
	{
		static Thread Start(VwUdpBroadcast udp)
		{
			Thread listener = new Thread(udp.Start);
			listener.IsBackground = true;
			listener.Start();
			// Gives Start time to bind before the test sends; a datagram sent earlier would be
			// lost.
			Thread.Sleep(300);
			return listener;
		}

		static bool Recorded(string mac)
		{
			using (UdpClient unit = new UdpClient())
			{
				byte[] data = Encoding.ASCII.GetBytes(ProcessRespTests.Reply("Lamp<LS", mac));
				unit.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, 31935));
			}
			// Polls at most 50 times at 100 ms, about 5 s, because the reply is handled on the
			// listener thread.
			for (int i = 0; i < 50 && ProcessRespTests.Unit(mac.ToUpper()) == null; i++)
				Thread.Sleep(100);
			return ProcessRespTests.Unit(mac.ToUpper()) != null;
		}

		static string SendAndReceive(VwUdpBroadcast udp, string cmd)
		{
			using (UdpClient unit = new UdpClient(31936))
			{
				// Makes Receive throw after 5 s instead of hanging when no command arrives.
				unit.Client.ReceiveTimeout = 5000;
				udp.Send(IPAddress.Loopback, cmd);
				IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
				return Encoding.ASCII.GetString(unit.Receive(ref sender));
			}
		}

		[Fact]
		public void ListensForReplies_UntilStop()
		{
			VwUdpBroadcast udp = new VwUdpBroadcast();
			Thread listener = Start(udp);
			Assert.True(Recorded("cc:01"));
			udp.Stop();
			// Join returning true shows that Stop made Start return.
			Assert.True(listener.Join(5000));
		}

		[Fact]
		public void SendsCommandToUnits()
		{
			Assert.Equal("STATUS?", SendAndReceive(new VwUdpBroadcast(), "STATUS?"));
		}

		[Fact]
		public void StartAfterStop_ListensAndSendsAgain()
		{
			VwUdpBroadcast udp = new VwUdpBroadcast();
			Thread listener = Start(udp);
			udp.Stop();
			Assert.True(listener.Join(5000));
			// The same object must bind again after Stop; both receiving and sending are then
			// checked.
			Start(udp);
			Assert.True(Recorded("cc:02"));
			Assert.Equal("PING", SendAndReceive(udp, "PING"));
			udp.Stop();
		}
	}
}
