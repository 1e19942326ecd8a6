/*
 * Collects the MAC addresses of Ethernet adapters as colon-separated uppercase hex strings,
 * logging each one. Adapters of any other type are skipped, and the returned array holds only the
 * Ethernet entries.
 */
using System;
using System.Net.Sockets;
using System.Net.NetworkInformation;

public class NetUtil
{
	/// <summary>
	/// ネットワークアダプタ MACアドレスチェック
	/// </summary>
    public static string[] ShowNetworkInterfaces()
    {
        NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
        int num = 0;
        // The array is sized for every adapter, then Array.Resize trims it to the number actually
        // filled.
        string[] result = new string[adapters.Length];

        foreach (NetworkInterface adapter in adapters)
        {
            PhysicalAddress address = adapter.GetPhysicalAddress();
            byte[] bytes = address.GetAddressBytes();
            string mac = null;
            if (adapter.NetworkInterfaceType != NetworkInterfaceType.Ethernet)
				continue;

            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte is written as two hex digits, so the bytes 0x0A,0x1B give "0A:1B". An
                // address with no bytes leaves mac null, and that null is stored.
                mac = mac + string.Format("{0}", bytes[i].ToString("X2"));
                if (i != bytes.Length - 1)
                {
                    mac = mac + ":";
                }
            }

		    DebugUtils.Log("Adapter" + num + " : " + adapter.Name + " MAC: " + mac, eDebugLogLevel.Web);

            result[num++] = mac;
        }
        Array.Resize(ref result, num);
        return result;
    }
}
