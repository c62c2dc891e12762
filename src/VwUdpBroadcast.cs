/*
 * Listens on UDP port 31935 for ASCII datagrams, passing each non-empty one to a new ProcessResp
 * tagged "ethernet", and broadcasts ASCII commands to port 31936. Start blocks its caller in the
 * receive loop until Stop, from another thread, sets the flag and closes the socket. Send uses its
 * own short-lived socket and works before Start, but not after Stop until Start runs again.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace StatusViewer
{
    public class VwUdpBroadcast
    {
        const Int32 UDP_UNIT_PORT = 31936;
        const Int32 UDP_REPLY_PORT = 31935;
        UdpClient m_udpListener = null;
        bool m_stopped = false;

        public VwUdpBroadcast()
        {
        }

        public void Start()
        {
            if (m_udpListener == null)
            {
                IPEndPoint ep = new IPEndPoint(IPAddress.Any, UDP_REPLY_PORT);
                m_udpListener = new UdpClient(ep);
                m_stopped = false;
                // Blocks here until Stop; another Start meanwhile returns at once because the
                // listener is no longer null.
                StartListening();
            }
        }

        public void Stop()
        {
            try
            {
                // The flag is set before Close so that, when the blocked Receive throws, the loop
                // sees it and exits instead of retrying on a null listener. Before any Start,
                // Close throws and is swallowed, but the flag stays set.
                m_stopped = true;
                m_udpListener.Close();
                m_udpListener = null;
            }
            catch { }
        }

        void StartListening()
        {
            while (!m_stopped)
            {
                try
                {
                    IPEndPoint remoteEndpoint = new IPEndPoint(IPAddress.Any, 0);
                    // Blocks until a datagram arrives; any exception, including the one Close
                    // causes, is swallowed and the loop re-checks m_stopped.
                    Byte[] receiveBytes = m_udpListener.Receive(ref remoteEndpoint);
                    String responseData = Encoding.ASCII.GetString(receiveBytes);
                    if (!string.IsNullOrEmpty(responseData))
                    {
                        ProcessResp resp = new ProcessResp();
                        resp.ParseReply("ethernet", responseData);
                    }
                }
                catch { }
            }
        }

        // Returns false when nothing was sent.
        public bool Send(IPAddress adapterAddress, String cmd)
        {
            // After Stop, every Send is ignored until Start is called again.
            if (m_stopped)
                return false;

            UdpClient udpSender = null;
            try
            {
                // Binding to the adapter's address picks the interface the broadcast leaves from,
                // with the reply port as source port.
                udpSender = new UdpClient(new IPEndPoint(adapterAddress, UDP_REPLY_PORT));
                udpSender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 1);
                udpSender.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.DontRoute, 1);
                IPEndPoint unitsEndpoint = new IPEndPoint(IPAddress.Broadcast, UDP_UNIT_PORT);
                byte[] data = Encoding.ASCII.GetBytes(cmd);
                udpSender.Send(data, data.Length, unitsEndpoint);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // Closed on every path, so a failed Send leaves no socket on the reply port.
                if (udpSender != null)
                    udpSender.Close();
            }
        }
    }
    
}
