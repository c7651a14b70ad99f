using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class DeviceIdentity
{
    // The device's id
    public string GetDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    // The MD5 hash of the device's id
    public string GetDeviceIdHash()
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(GetDeviceId()))).ToLower();
    }
}
