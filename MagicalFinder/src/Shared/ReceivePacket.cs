/*
 * Opens a receiving socket through a wrapped library receiver, logging each failure, and passes on
 * the packet list that receiver returns. Every member forwards to the same library instance, which
 * CloseSocket disposes.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using MagicalFinder.WPF;

namespace MagicalFinder.Shared
{
    public class ReceivePacket
    {
        /// <summary>
        /// Bounds the port scan; because it is below 65535, port++ in the loop cannot wrap.
        /// </summary>
        private const ushort PROTOCOL_V2_MAX_PORT = 51265;
        private MagicalFinderLib.Shared.ReceivePacket rp = new MagicalFinderLib.Shared.ReceivePacket();

        /// <summary>
        /// Set only when a socket opens, so a failed OpenSocket leaves the previous value, 0 if
        /// none has opened.
        /// </summary>
        private ushort _RecvPortNumber;

        public bool IPv6Support
        {
            get { return rp.IPv6Support; }
            set { rp.IPv6Support = value; }
        }

        public bool ProtocolVer2
        {
            get { return rp.ProtocolVer2; }
            set { rp.ProtocolVer2 = value; }
        }

        public ushort RecvPortNumber { get { return _RecvPortNumber; } }

        public bool OpenSocket(ushort PortNumber)
        {
            bool result = false;

            // Without ProtocolVer2 only PortNumber is tried. With it, a start of 51262 scans 51262
            // to 51265, and a start above 51265 runs no iteration and returns false.
            ushort endPort = (ProtocolVer2 ? PROTOCOL_V2_MAX_PORT : PortNumber);
            for (ushort port = PortNumber; port <= endPort; port++)
            {
                try
                {
                    rp.OpenSocket(port);
                    _RecvPortNumber = port;
                    result = true;
                }
                catch (SocketException se)
                {
                    App.Log.Warn(string.Format("IPv6Support={0}, ProtocolVer2={1}, PortNumber={2}", IPv6Support.ToString(), ProtocolVer2.ToString(), port.ToString()), this.GetType().Name, "OpenSocket");
                    App.Log.Warn(se.ToString(), this.GetType().Name, "OpenSocket");

                    // A SocketException moves on to the next port. Any other exception falls
                    // through to the break and ends the scan with false, as a success ends it with
                    // true.
                    continue;
                }
                catch (Exception e)
                {
                    App.Log.Error(string.Format("IPv6Support={0}, ProtocolVer2={1}, PortNumber={2}", IPv6Support.ToString(), ProtocolVer2.ToString(), port.ToString()), this.GetType().Name, "OpenSocket");
                    App.Log.Error(e.ToString(), this.GetType().Name, "OpenSocket");

                    result = false;
                }
                break;
            }

            return result;
        }

        public void CloseSocket()
        {
            rp.Dispose();
        }

        public List<MagicalFinderLib.Shared.APFPStruct> getAPFPStructList(bool bDiscoveryPacket)
        {
            return rp.getAPFPStructList(bDiscoveryPacket);
        }
    }
}
