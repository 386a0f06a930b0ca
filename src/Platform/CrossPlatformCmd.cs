/*
 * Declares integer message IDs and result codes as plain constants and holds no logic. The IDs
 * fall in separate ranges: memory queries 1–3, callback messages 10–60, platform requests 100–504
 * and string queries 1200–1302. The result codes restart at 0 for every group, so their meaning
 * depends on which message carried them. Because these are const fields, their values are copied
 * into any code that refers to them at build time, so changing a value also means rebuilding those
 * callers.
 */
using UnityEngine;
using Game.Scripts.Main.Tools;

namespace Game.Scripts.Main.Platform
{
    public class CrossPlatformCmd
    {
        /// 获取系统可用内存字节数
        //!!!!!!不要随意改动代码，需要与其他中间件配合调用!!!!!!!!
        //------------------------------------get_long_msg
        public const int GET_LONG_MSG_SYSTEM_AVAILABLE_MEMORY = 1;
        /// <summary>
        /// The memory queries use 1 to 3. These numbers overlap the result codes but not the
        /// callback IDs, so they only make sense as memory-query IDs.
        /// </summary>
        public const int GET_LONG_MSG_SYSTEM_TOTAL_MEMORY = 2;
        public const int GET_LONG_MSG_SYSTEM_USED_MEMORY = 3;

        //------------------------------------- unity_msg ----------------------
        public const int UNITY_MSG_TENCENT_QQ_LOGIN_CALLBACK = 10;
        public const int UNITY_MSG_TENCENT_QQ_SHARE_CALLBACK = 11;

        /// <summary>
        /// Callback IDs are grouped in tens by provider: 10s for QQ, 20s for WeChat, 30s for Ali
        /// and 50s for Apple.
        /// </summary>
        public const int UNITY_MSG_TENCENT_WX_LOGIN_CALLBACK = 20;
        public const int UNITY_MSG_TENCENT_WX_PAY_CALLBACK = 21;
        public const int UNITY_MSG_TENCENT_WX_SHARE_CALLBACK = 22;

        public const int UNITY_MSG_ALI_AUTH_CALLBACK = 30;
        public const int UNITY_MSG_ALI_PAY_CALLBACK = 31;

        public const int UNITY_MSG_APPLE_PAY_CALLBACK = 50;
        public const int UNITY_MSG_APPLE_SHOW_PRODUCT_CALLBACK = 51;
        public const int UNITY_MSG_APPLE_COMPLETE_TRANSACTION_CALLBACK = 52;
        public const int UNITY_MSG_APPLE_FAILED_TRANSACTION_CALLBACK = 53;
        public const int UNITY_MSG_APPLE_RESTORE_TRANSACTION_CALLBACK = 54;

        /// <summary>
        /// Apple login and the product-not-found callback continue the 50s block after the
        /// transaction callbacks at 50–54.
        /// </summary>
        public const int UNITY_MSG_APPLE_LOGIN_CALLBACK = 55;
        public const int UNITY_MSG_APPLE_PRODUCT_NOT_FOUND_CALLBACK = 56;

        public const int UNITY_MSG_SMS_CODE_CALLBACK = 60;

        //------------------------------------- platform message -----------------------
        public const int PLATFORM_MSG_TENCENT_QQ_PERMISSION_GRANTED = 100;
        /// <summary>
        /// Request IDs are grouped in hundreds by provider, and the last digits are ordered within
        /// each block.
        /// </summary>
        public const int PLATFORM_MSG_TENCENT_QQ_LOGIN = 101;
        public const int PLATFORM_MSG_TENCENT_QQ_SHARE = 102;

        public const int PLATFORM_MSG_TENCENT_WX_LOGIN = 201;
        public const int PLATFORM_MSG_TENCENT_WX_SHARE = 202;
        public const int PLATFORM_MSG_TENCENT_WX_PAY = 203;

        public const int PLATFORM_MSG_ALI_PAY = 301;
        public const int PLATFORM_MSG_ALI_AUTH = 302;

        /// <summary>
        /// The sandbox variant stays in the Ali 300 block, and Apple requests start at 401.
        /// </summary>
        public const int PLATFORM_MSG_ALI_PAY_SANDBOX = 303;
        public const int PLATFORM_MSG_APPLE_PAY = 401;
		public const int PLATFORM_MSG_APPLE_AUTH = 402;

        public const int PLATFORM_MSG_GDT_INIT = 501;
        public const int PLATFORM_MSG_GDT_ON_REGISTER=502;
        public const int PLATFORM_MSG_GDT_ON_PURCHASE = 503;
        public const int PLATFORM_MSG_GDT_LOG_ACTION=504;

        //------------------------------------- platform get string message -----------------------
        public const int GET_STRING_MSG_CAN_MAKE_PAYMENT = 1200;
        /// <summary>
        /// The string queries start at 1200 and 1300, well above every other ID group, so they
        /// cannot collide with the request or callback IDs.
        /// </summary>
        public const int GET_STRING_MSG_IS_H265_SUPPORTED = 1301;
		public const int GET_STRING_MSG_IS_WX_APP_INSTALLED = 1302;

        //------------------------------------- tencent callback code --------------------

        // QQ or Tim login
        public const int TENCENT_QQ_LOGIN_CALLBACK_SUCCESS = 0;
        public const int TENCENT_QQ_LOGIN_CALLBACK_FAILED = 1;
        public const int TENCENT_QQ_LOGIN_CALLBACK_CANCELLED = 2;

        // WX login
        public const int TENCENT_WX_LOGIN_CALLBACK_SUCCESS = 0;
        public const int TENCENT_WX_LOGIN_CALLBACK_FAILED = 1;
        public const int TENCENT_WX_LOGIN_CALLBACK_CANCELLED = 2;

        // WX pay
        public const int TENCENT_WX_PAY_CALLBACK_FAILED = 0;
        /// <summary>
        /// Unlike the WeChat login codes, the WeChat pay codes use 0 for failure and 1 for success.
        /// </summary>
        public const int TENCENT_WX_PAY_CALLBACK_SUCCESS = 1;
        public const int TENCENT_WX_PAY_CALLBACK_CANCELLED = 2;

        // apple login
        public const int APPLE_LOGIN_CALLBACK_SUCCESS = 0;
        public const int APPLE_LOGIN_CALLBACK_FAILED = 1;
        public const int APPLE_LOGIN_CALLBACK_OTHER = 2;
        /// <summary>
        /// The Apple login codes extend to 3, one more than the QQ and WeChat login sets.
        /// </summary>
        public const int APPLE_LOGIN_CALLBACK_LOW_VERSION = 3;

        //------------------------------------- ali callback code --------------------

        // ali pay 
        public const int ALI_PAY_CALLBACK_CANCELLED = 0;
        /// <summary>
        /// The Ali pay and Ali login codes only distinguish cancelled (0) from succeeded (1);
        /// neither has a separate failure code.
        /// </summary>
        public const int ALI_PAY_CALLBACK_SUCCEED = 1;

        // ali login 
        public const int ALI_LOGIN_CALLBACK_CANCELLED = 0;
        public const int ALI_LOGIN_CALLBACK_SUCCEED = 1;
        //------------------------------------- apple callback code --------------------

        //applepay apple pay
        public const int APPLE_PAY_CALLBACK_CANCELLED_OR_FAILED = 0;
        /// <summary>
        /// A single code, 0, covers both cancellation and failure, so callers cannot tell the two
        /// apart from this value alone.
        /// </summary>
        public const int APPLE_PAY_CALLBACK_SUCCEED = 1;

        //------------------------------------- share callback code --------------------
        //wx share callback code
        public const int TENCENT_WX_SHARE_CALLBACK_FAILED = 0;
        public const int TENCENT_WX_SHARE_CALLBACK_SUCCESS = 1;
        
        //qq share callback code
        public const int TENCENT_QQ_SHARE_CALLBACK_FAILED = 0;
         /// <summary>
         /// The QQ share codes add cancel (2) and warning (3) on top of the WeChat share pair,
         /// while keeping 0 for failure and 1 for success.
         /// </summary>
         public const int TENCENT_QQ_SHARE_CALLBACK_SUCCESS = 1;
        public const int TENCENT_QQ_SHARE_CALLBACK_CANCEL = 2;
        public const int TENCENT_QQ_SHARE_CALLBACK_WARNING = 3;
    }
}
