// Stand-in for the switcher SDK's discovery class (CBMDSwitcherDiscovery): instead of a network
// device it reaches an in-process SimulatedSwitcher, which answers on this machine's own addresses.
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace BMDSwitcherAPI
{
    public class CBMDSwitcherDiscovery : IBMDSwitcherDiscovery
    {
        private SimulatedSwitcher device;

        public void ConnectTo(string deviceAddress, out IBMDSwitcher switcherDevice, out _BMDSwitcherConnectToFailure failReason)
        {
            switcherDevice = null;
            failReason = 0;
            if (!IsThisMachine(deviceAddress))
            {
                // No switcher answers there: the SDK reports it with a failure reason and a failed HRESULT.
                failReason = _BMDSwitcherConnectToFailure.bmdSwitcherConnectToFailureNoResponse;
                throw new COMException("No switcher answers at " + deviceAddress, unchecked((int)0x80004005));
            }
            if (device == null)
                device = new SimulatedSwitcher();
            switcherDevice = device;
        }

        // Only compares the address with this machine's names and addresses; no traffic is sent.
        private static bool IsThisMachine(string address)
        {
            if (string.IsNullOrEmpty(address))
                return false;
            if (address.Equals("localhost", StringComparison.OrdinalIgnoreCase) || address.Equals(Dns.GetHostName(), StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress ip;
            if (!IPAddress.TryParse(address, out ip))
                return false;
            if (IPAddress.IsLoopback(ip))
                return true;
            return NetworkInterface.GetAllNetworkInterfaces()
                .SelectMany(n => n.GetIPProperties().UnicastAddresses)
                .Any(u => u.Address.Equals(ip));
        }
    }
}
