using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public class Telvatia
{
    // The device's id
    public string ebonitovajagolova()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    // The check value of the device's id
    public string Sijska()
    {
        return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(ebonitovajagolova()))).ToLower();
    }
}
