using Game.Scripts.Main.Platform;

namespace Game.Scripts.Main.NetworkModule
{
    /// <summary>
    /// Requests to the native side, valued as their CrossPlatformCmd numbers.
    /// </summary>
    public enum PlatMsgType
    {
        QqPermissionGranted = CrossPlatformCmd.PLATFORM_MSG_TENCENT_QQ_PERMISSION_GRANTED,
        QqLogin = CrossPlatformCmd.PLATFORM_MSG_TENCENT_QQ_LOGIN,
        QqShare = CrossPlatformCmd.PLATFORM_MSG_TENCENT_QQ_SHARE,
        WxAppLogin = CrossPlatformCmd.PLATFORM_MSG_TENCENT_WX_LOGIN,
        WxShare = CrossPlatformCmd.PLATFORM_MSG_TENCENT_WX_SHARE,
        WxAppPay = CrossPlatformCmd.PLATFORM_MSG_TENCENT_WX_PAY,
        AliAppPay = CrossPlatformCmd.PLATFORM_MSG_ALI_PAY,
        AliAppPayBySandbox = CrossPlatformCmd.PLATFORM_MSG_ALI_PAY_SANDBOX,
        AppleAppPay = CrossPlatformCmd.PLATFORM_MSG_APPLE_PAY,
        AppleAppLogin = CrossPlatformCmd.PLATFORM_MSG_APPLE_AUTH,
        GdtInit = CrossPlatformCmd.PLATFORM_MSG_GDT_INIT,
        GdtSetRegister = CrossPlatformCmd.PLATFORM_MSG_GDT_ON_REGISTER,
        GdtSetPurchase = CrossPlatformCmd.PLATFORM_MSG_GDT_ON_PURCHASE,
        GdtLogAction = CrossPlatformCmd.PLATFORM_MSG_GDT_LOG_ACTION,
        IsCanIapPay = CrossPlatformCmd.GET_STRING_MSG_CAN_MAKE_PAYMENT,
        IsH265 = CrossPlatformCmd.GET_STRING_MSG_IS_H265_SUPPORTED,
        IsWxAppInstalled = CrossPlatformCmd.GET_STRING_MSG_IS_WX_APP_INSTALLED,
    }
}
