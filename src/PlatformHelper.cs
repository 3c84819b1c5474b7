/*
 * Reports the device id and platform type, with public flags set from outside. FakeMobile makes
 * the device count as mobile, Android and iOS at once, and reports a handheld device type.
 */
using UnityEngine;

public static class PlatformHelper
{
    static PlatformHelper()  {}

    public static string getDeviceId()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public static DeviceType DeviceType
    {
        get
        {
            if (FakeMobile) { return DeviceType.Handheld; }
            return SystemInfo.deviceType;
        }
    }

    public static bool isMobile() { return Ios || FakeMobile || Android; }
    public static bool isAndroid() { return FakeMobile || Android; }
    public static bool isIos() { return FakeMobile || Ios; }

    public static bool    FakeMobile = false;
    public static bool    Ios = false;
    public static bool    Android = false;
}
