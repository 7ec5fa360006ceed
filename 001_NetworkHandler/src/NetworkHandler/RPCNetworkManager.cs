/*
 * Answers COM network queries by reading the .NET interface list fresh on each call, and keeps no
 * state between calls. The name and speed methods use the same filter and take the first interface
 * that passes it, so in one enumeration order both describe the same adapter. Connectivity is
 * checked on its own.
 */
using System;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace NetworkHandler
{
    [Guid("2807954d-c06b-4576-ac0d-152450cfb845")]
    [ClassInterface(ClassInterfaceType.None)]
    [ProgId("NetworkHandler.RPCNetworkManager")]
    public class RPCNetworkManager : INetworkManager
    {
        public string GetRPCNetworkType()
        {
            string networkType = "";
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                // An interface qualifies only if it supports multicast, has received at least one
                // IPv4 unicast packet and reports Up.
                if (networkInterface.SupportsMulticast == true && networkInterface.GetIPv4Statistics().UnicastPacketsReceived >= 1)
                {
                    if (networkInterface.OperationalStatus.ToString() == "Up")
                    {
                        networkType = networkInterface.Name;
                        break;
                    }
                }
            }
            // Returns an empty string when no interface qualifies.
            return networkType;
        }
        public long GetRPCNetworkSpeed()
        {
            long currentSpeed = 0;
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in networkInterfaces)
            {
                if (networkInterface.SupportsMulticast == true && networkInterface.GetIPv4Statistics().UnicastPacketsReceived >= 1)
                {
                    if (networkInterface.OperationalStatus.ToString() == "Up")
                    {
                        // Speed is in bits per second and stays 0 when nothing matches.
                        currentSpeed = networkInterface.Speed;
                        break;
                    }
                }
            }
            return currentSpeed;
        }

        public bool GetNetworkConnectivityStatus()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
