/*
 * Defines a COM dual interface with three network queries: the adapter name, the adapter speed and
 * connectivity; each has a fixed dispatch ID for late-bound callers.
 */
using System;
using System.Runtime.InteropServices;

namespace NetworkHandler
{
    [Guid("60b8697f-0b0e-4aad-b8cc-6322beee2c16")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface INetworkManager
    {
        [DispId(1)]
        string GetRPCNetworkType();
        [DispId(2)]
        long GetRPCNetworkSpeed();
        [DispId(3)]
        bool GetNetworkConnectivityStatus();
    }
}
