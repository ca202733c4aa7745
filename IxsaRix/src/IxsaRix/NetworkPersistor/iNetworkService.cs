/*
 * Sends a string payload asynchronously and reports through NetworkService.CallBack.
 */
using System;

namespace IxsaRix.NetworkPersistor
{
    interface iNetworkService
    {
        void SendAsync(String payload, NetworkService.CallBack callBack);
    }
}
