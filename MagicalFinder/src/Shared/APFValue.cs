using System;

namespace MagicalFinder.Shared
{
    /// <summary>
    /// Reply codes and authentication status codes share one byte range, so for example 0x01 is
    /// both APF_REPLY and APF_ERR_PASSWORD_WRONG; only compare a value against constants of the
    /// matching kind.
    /// </summary>
    internal class APFValue
    {
        /// <summary>
        /// apfp_ac_key used for Broadcast
        /// </summary>
        public const byte APF_REPLY = 0x01;
        /// <summary>
        /// apfp_op of Router
        /// </summary>
        public const byte APF_RR_REPLY = 0x05;
        /// <summary>
        /// apfp_op of Range Extender
        /// </summary>
        public const byte APF_RA_REPLY = 0x06;
        /// <summary>
        /// apfp_op of Landisk
        /// </summary>
        public const byte APF_LANDISK_REPLY = 0x07;
        /// <summary>
        /// apfp_op of Wireless Access Point
        /// </summary>
        public const byte APF_WAP_REPLY = 0x10;
        /// <summary>
        /// apfp_opof AirStation
        /// </summary>
        public const byte APF_WRT_REPLY = 0x11;
        /// <summary>
        /// apfp_op of AirCafe
        /// </summary>
        public const byte APF_WCB_REPLY = 0x12;
        /// <summary>
        /// apfp_op of WebPresenter
        /// </summary>
        public const byte APF_WRP_REPLY = 0x13;
        /// <summary>
        /// apfp_opof AirStation (Router Mode Only)
        /// </summary>
        public const byte APF_RT_REPLY = 0x14;
        /// <summary>
        /// apfp_op of NAS
        /// </summary>
        public const byte APF_NAS_REPLY = 0x15;
        /// <summary>
        /// apfp_op of IP Camera
        /// </summary>
        public const byte APF_IPCAM_REPLY = 0x16;
        /// <summary>
        /// apfp_op of STB
        /// </summary>
        public const byte APF_STB_REPLY = 0x17;
        /// <summary>
        /// apfp_op of IP Tuner
        /// </summary>
        public const byte APF_IPTUNER_REPLY = 0x18;
        /// <summary>
        /// apfp_op of PicaDock (used name is VPNWiFiBox)
        /// </summary>
        public const byte APF_VPNBOX_REPLY = 0x19;
        /// <summary>
        /// apfp_op of WiredDevices
        /// </summary>
        public const byte APF_WIRED_DEVICE_REPLY = 0x1A;
        /// <summary>
        /// apfp_op of WIFI_ODD
        /// </summary>
        public const byte APF_WIFIODD_REPLY = 0x1B;
        /// <summary>
        /// apfp_op of Web Storage System
        /// </summary>
        public const byte APF_WSS_REPLY = 0x1C;
        /// <summary>
        /// Authentication result codes; only APF_SUCCESS and APF_ERR_BUSY are tested by
        /// APFPUtility.
        /// </summary>
        public const byte APF_SUCCESS = 0x00;
        public const byte APF_ERR_PASSWORD_WRONG = 0x01;
        public const byte APF_ERR_TIMEOUT = 0x02;
        public const byte APF_ERR_LOCKED = 0x03;
        public const byte APF_ERR_BUSY = 0x04;
    }
}
