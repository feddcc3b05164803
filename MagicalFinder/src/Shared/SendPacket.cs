/*
 * Forwards send settings and packet requests to a wrapped library sender and turns its exceptions
 * into a false return plus two error log lines. The properties hold no state of their own, so
 * setting one here sets it on that sender, and the values in effect at call time are what each
 * failure log reports. Each Send method follows one pattern: call through and return true, or on
 * any exception log and return false.
 */
using System;
using System.Net.Sockets;
using MagicalFinder.WPF;

namespace MagicalFinder.Shared
{
    class SendPacket
    {
        /// <summary>
        /// The single library sender that every property and method below reads from or writes to.
        /// </summary>
        private MagicalFinderLib.Shared.SendPacket sp = new MagicalFinderLib.Shared.SendPacket();

        /// <summary>
        /// Addresses are logged as given, so a null one shows as an empty field in the failure
        /// context line.
        /// </summary>
        public string IPv4Address
        {
            get { return sp.IPv4Address; }
            set { sp.IPv4Address = value; }
        }

        public string IPv6Address
        {
            get { return sp.IPv6Address; }
            set { sp.IPv6Address = value; }
        }

        public ushort PortNumber
        {
            get { return sp.PortNumber; }
            set { sp.PortNumber = value; }
        }

        public bool IPv6Support
        {
            get { return sp.IPv6Support; }
            set { sp.IPv6Support = value; }
        }

        public bool ProtocolVer2
        {
            get { return sp.ProtocolVer2; }
            set { sp.ProtocolVer2 = value; }
        }

        public ushort ClientPortNumber
        {
            get { return sp.ClientPortNumber; }
            set { sp.ClientPortNumber = value; }
        }

        /// <summary>
        /// Returns false instead of throwing, so callers must check the result; the exception text
        /// reaches only the log.
        /// </summary>
        public bool SendDiscoveryPacket(uint apfp_xid)
        {
            // The catch takes any exception, not only socket errors, so argument errors raised by
            // the library also come back as false.
            try
            {
                sp.SendDiscoveryPacket(apfp_xid);
                return true;
            }
            catch (Exception e)
            {
                // Discovery is the only sender that adds one of its own arguments, the xid, to the
                // context line; the others log just the sender settings.
                App.Log.Error(string.Format("IPv4Address={0}, IPv6Address={1}, PortNumber={2}, IPv6Support={3}, ProtocolVer2={4}, ClientPortNumber={5}, apfp_xid={6}", IPv4Address, IPv6Address, PortNumber.ToString(), IPv6Support.ToString(), ProtocolVer2.ToString(), ClientPortNumber.ToString(), apfp_xid.ToString()), this.GetType().Name, "SendDiscoveryPacket");
                App.Log.Error(e.ToString(), this.GetType().Name, "SendDiscoveryPacket");

                return false;
            }
        }

        /// <summary>
        /// Every argument goes positionally, in the same order, to the library call; many
        /// neighbours share a type, so a swapped pair still compiles.
        /// </summary>
        public bool SendSetupPacket(uint apfp_xid, byte apfp_flags, string apfp_app_mac, string apfp_dev_addr, string apfp_dev_mask, string apfp_dev_gw, ushort apfp_httppt, string apfp_mac, string apfp_dev_name, string apfp_password, byte ipv6_set_flag, string ipv6_link_local_addr, string ipv6_global_addr, string ipv6_gateway_addr, bool ipv6_on, byte ipv4_dns_set_flag, string ipv4_primary_addr, string ipv4_secondary_addr, bool ipv4_dns_on, byte ipv6_dns_set_flag, string ipv6_primary_addr, string ipv6_secondary_addr, bool ipv6_dns_on)
        {
            try
            {
                sp.SendSetupPacket(apfp_xid, apfp_flags, apfp_app_mac, apfp_dev_addr, apfp_dev_mask, apfp_dev_gw, apfp_httppt, apfp_mac, apfp_dev_name, apfp_password, ipv6_set_flag, ipv6_link_local_addr, ipv6_global_addr, ipv6_gateway_addr, ipv6_on, ipv4_dns_set_flag, ipv4_primary_addr, ipv4_secondary_addr, ipv4_dns_on, ipv6_dns_set_flag, ipv6_primary_addr, ipv6_secondary_addr, ipv6_dns_on);
                return true;
            }
            catch (Exception e)
            {
                // The context line lists addresses, ports and flags only; none of the call's own
                // arguments, the password included, is written.
                App.Log.Error(string.Format("IPv4Address={0}, IPv6Address={1}, PortNumber={2}, IPv6Support={3}, ProtocolVer2={4}, ClientPortNumber={5}", IPv4Address, IPv6Address, PortNumber.ToString(), IPv6Support.ToString(), ProtocolVer2.ToString(), ClientPortNumber.ToString()), this.GetType().Name, "SendSetupPacket");
                App.Log.Error(e.ToString(), this.GetType().Name, "SendSetupPacket");

                return false;
            }
        }

        /// <summary>
        /// Same catch, log and return false pattern as the other senders; EncodeAuthentication is
        /// handed through unchanged.
        /// </summary>
        public bool SendAuthPacket(uint apfp_xid, string apfp_app_mac, string apfp_mac, string apfp_dev_name, string apfp_password, bool EncodeAuthentication)
        {
            try
            {
                sp.SendAuthPacket(apfp_xid, apfp_app_mac, apfp_mac, apfp_dev_name, apfp_password, EncodeAuthentication);
                return true;
            }
            catch (Exception e)
            {
                App.Log.Error(string.Format("IPv4Address={0}, IPv6Address={1}, PortNumber={2}, IPv6Support={3}, ProtocolVer2={4}, ClientPortNumber={5}", IPv4Address, IPv6Address, PortNumber.ToString(), IPv6Support.ToString(), ProtocolVer2.ToString(), ClientPortNumber.ToString()), this.GetType().Name, "SendAuthPacket");
                App.Log.Error(e.ToString(), this.GetType().Name, "SendAuthPacket");

                return false;
            }
        }

        /// <summary>
        /// Hands the nonce from the device's answer and the password to the library sender, which
        /// puts their digest in the password field.
        /// </summary>
        public bool SendDigestAuthPacket(uint apfp_xid, string apfp_app_mac, string apfp_mac, string apfp_dev_name, string nonce, string apfp_password, bool EncodeAuthentication)
        {
            // The nonce and password go to the library together; this wrapper does not compute the
            // digest itself.
            try
            {
                sp.SendDigestAuthPacket(apfp_xid, apfp_app_mac, apfp_mac, apfp_dev_name, nonce, apfp_password, EncodeAuthentication);
                return true;
            }
            catch (Exception e)
            {
                App.Log.Error(string.Format("IPv4Address={0}, IPv6Address={1}, PortNumber={2}, IPv6Support={3}, ProtocolVer2={4}, ClientPortNumber={5}", IPv4Address, IPv6Address, PortNumber.ToString(), IPv6Support.ToString(), ProtocolVer2.ToString(), ClientPortNumber.ToString()), this.GetType().Name, "SendDigestAuthPacket");
                App.Log.Error(e.ToString(), this.GetType().Name, "SendDigestAuthPacket");

                return false;
            }
        }

        /// <summary>
        /// Takes no device name, unlike the authentication senders, and logs failures the same way.
        /// </summary>
        public bool SendUnlockPacket(uint apfp_xid, string apfp_app_mac, string apfp_mac, string apfp_password)
        {
            try
            {
                sp.SendUnlockPacket(apfp_xid, apfp_app_mac, apfp_mac, apfp_password);
                return true;
            }
            catch (Exception e)
            {
                App.Log.Error(string.Format("IPv4Address={0}, IPv6Address={1}, PortNumber={2}, IPv6Support={3}, ProtocolVer2={4}, ClientPortNumber={5}", IPv4Address, IPv6Address, PortNumber.ToString(), IPv6Support.ToString(), ProtocolVer2.ToString(), ClientPortNumber.ToString()), this.GetType().Name, "SendUnlockPacket");
                App.Log.Error(e.ToString(), this.GetType().Name, "SendUnlockPacket");

                return false;
            }
        }
    }
}
