using System;
using System.Linq;
using System.Net.NetworkInformation;

namespace GalteZo.Core
{
    /// <summary>
    /// The PC's unit number for USR export, taken from the MAC address of the first network card.
    /// </summary>
    public class MACAddress
    {
        private static readonly Lazy<MACAddress> _instance = new Lazy<MACAddress>(() => new MACAddress());

        public static MACAddress Instance => _instance.Value;

        public uint PCUnitNumber { get; }

        private MACAddress()
        {
            var nic = NetworkInterface.GetAllNetworkInterfaces()
                .FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback && n.GetPhysicalAddress().GetAddressBytes().Length >= 4);
            if (nic == null)
                return;
            // The low four bytes of the MAC address.
            byte[] mac = nic.GetPhysicalAddress().GetAddressBytes();
            PCUnitNumber = BitConverter.ToUInt32(mac, mac.Length - 4);
        }
    }
}
