/*
 * Test singleton whose methods each send one PlatMsgType request to the native side through
 * PlatMsgManager, or read a string answer back and log it. Pay methods forward the Data property
 * as the order or product payload. OnAwake destroys the object it sits on, so the component does
 * not remain in the scene.
 */
using Game.Scripts.Main.NetworkModule;
using Game.Scripts.Main.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Main.Platform
{
    public class CrossPlatformTestComponent : UnitySingleton<CrossPlatformTestComponent>
    {
        /// <summary>
        /// Public so Unity serializes them and they can be assigned in the Inspector.
        /// </summary>
        public Button BtnQqPermissionGranted;
        public Button BtnQqLogin;
        public Button BtnWxLogin;
        public Button BtnWxPay;
        public Button BtnAliPay;
        public Button BtnAliPayBySandbox;
        public Button BtnAppleLogin;
        public Button BtnApplePay;
        public Button BtnIsH265;

        protected override bool IsDontDestroyOnLoad => false;

        /// <summary>
        /// Product id or order info that the pay methods pass as the first string argument.
        /// </summary>
        public string Data { get; set; }


        protected override void OnAwake()
        {
            // Destroy takes effect at the end of the frame, removing the whole GameObject with
            // this singleton.
            Destroy(gameObject);
        }

        private void OnQqShare()
        {
            Debug.Log("QqShare");
            // Arguments are the message id cast to int, then three ints, then three strings;
            // unused slots are zero or empty.
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.QqShare, 0, 0, 0, "分享到QQ的内容。", "", "");
        }

        private void OnWxShare()
        {
            Debug.Log("WxShare");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.WxShare, 0, 0, 0, "分享到微信的内容。", "", "");
        }

        private void OnIsWxAppInstalled()
        {
            // The answer comes back as a string and is only logged.
            var isWxAppInstalled = PlatMsgManager.Instance.GetStringFromPlatform((int)PlatMsgType.IsWxAppInstalled);
            Debug.Log($"isWxAppInstalled: {isWxAppInstalled}");
        }

        private void OnIsH265()
        {
            var isH265 = PlatMsgManager.Instance.GetStringFromPlatform((int)PlatMsgType.IsH265);
            Debug.Log($"h265 is {isH265}");
        }

        public void OnApplePay()
        {
            var canMakePayment = PlatMsgManager.Instance.GetStringFromPlatform((int)PlatMsgType.IsCanIapPay);
            Debug.Log($"start apple pay, can make payment: {canMakePayment}, product id: {Data} ...");
            // Only the exact string "false" stops the call; "False", an empty string or null all
            // go on to send.
            if (canMakePayment == "false")
            {
                return;
            }

            // Data is sent unchanged, even when empty.
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.AppleAppPay, 0, 0, 0, Data, "", "");
        }

        private void OnAppleLogin()
        {
            Debug.Log("start apple login...");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.AppleAppLogin, 0, 0, 0, "", "", "");
        }

        public void OnAliPay()
        {
            Debug.Log($"start ali pay, order info: {Data} ...");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.AliAppPay, 0, 0, 0, Data, "", "");
        }

        public void OnAliPayBySandbox()
        {
            Debug.Log($"start ali pay by sandbox, order info: {Data} ...");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.AliAppPayBySandbox, 0, 0, 0, Data, "", "");
        }

        public void OnWxPay()
        {
            Debug.Log($"start wx pay, order info: {Data} ...");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.WxAppPay, 0, 0, 0, Data, "", "");
        }

        private void OnWxLogin()
        {
            Debug.Log("start wx login...");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.WxAppLogin, 0, 0, 0, "", "", "");
        }

        private void OnQqLogin()
        {
            Debug.Log("start qq login...");
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.QqLogin, 0, 0, 0, "", "", "");
        }

        private void OnQqPermissionGranted()
        {
            Debug.Log("start qq permission granted...");
            // The first int is 1 here, while the other senders pass 0.
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.QqPermissionGranted, 1, 0, 0, "", "", "");
        }
        private void InitGdtSdk()
        {
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.GdtInit, 0, 0, 0, "", "", "");
        }

        private void OnRegister()
        {
            var accountType = "Mobile";
            // The account type is always the fixed string "Mobile".
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.GdtSetRegister, 0, 0, 0, accountType, "", "");
        }

        private void OnPurchase()
        {
            var quantity = 1;
            var productTypeNum = 1;
            var currencyType = 1;
            var contentName = "";
            var contentId = "";
            var orderId = "";
            // The three ints carry quantity, product type and currency, each 1; the strings are
            // empty.
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.GdtSetPurchase, quantity, productTypeNum, currencyType, contentName, contentId, orderId);
        }

        private void LogAction(string actionType)
        {
            // actionType goes through as the first string argument.
            PlatMsgManager.Instance.SendUnityMessageToPlatform((int)PlatMsgType.GdtLogAction, 0, 0, 0, actionType, "", "");
        }
    }
}
