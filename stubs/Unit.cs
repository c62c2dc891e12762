// Stand-in for one networked unit (a device), for trying StatusViewer without the hardware.
// It answers every datagram on UDP 31936 with its status reply, in the 17 fields that
// ProcessResp.ParseReply reads, sent to the sender's address at port 31935.
// Usage: mono Unit.exe NAME MAC IP DHCP VERSION RED GRN BLU CURRENT
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

class Unit
{
	static void Main(string[] args)
	{
		UdpClient udp = new UdpClient();
		udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
		udp.Client.Bind(new IPEndPoint(IPAddress.Any, 31936));
		while (true)
		{
			IPEndPoint sender = new IPEndPoint(IPAddress.Any, 0);
			udp.Receive(ref sender);
			// Answer after a pause, as a unit does: until Send closes its socket, that socket
			// holds the sender's address at port 31935 too and would take the reply.
			Thread.Sleep(100);
			// Fields: name<LS, DHCP, version, -, -, adapter IP, MAC, IP, -, red, green, blue, current, -, -, -, -
			string reply = string.Join(",", args[0] + "<LS", args[3], args[4], "", "", sender.Address.ToString(),
				args[1], args[2], "", args[5], args[6], args[7], args[8], "", "", "", "");
			byte[] data = Encoding.ASCII.GetBytes(reply);
			udp.Send(data, data.Length, new IPEndPoint(sender.Address, 31935));
		}
	}
}
