using Game.Scripts.Main.Tools;
using UnityEngine;

namespace Game.Scripts.Main.Platform
{
    /// <summary>
    /// Sends requests to the native SDK side and takes its answers through the object named
    /// "PlatformComponent", to which the native side sends them.
    /// </summary>
    public class PlatMsgManager : Singleton<PlatMsgManager>
    {
        private const string BridgeClassName = "com.platform.sdk.PlatformBridge";
        private PlatformComponent _platformComponent;
        private AndroidJavaClass _bridge;

        public void Init()
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                _bridge ??= new AndroidJavaClass(BridgeClassName);
            }
            if (_platformComponent)
            {
                return;
            }
            _platformComponent = new GameObject("PlatformComponent").AddComponent<PlatformComponent>();
            _platformComponent.SetOnPlatform(OnPlatformMsg);
        }

        public void SendUnityMessageToPlatform(int msgId, int paramInt1, int paramInt2, int paramInt3,
            string paramString1, string paramString2, string paramString3)
        {
            if (_bridge == null)
            {
                Debug.Log($"PlatMsgManager: no native side, message {msgId} not sent");
                return;
            }
            _bridge.CallStatic("sendUnityMessageToPlatform", msgId, paramInt1, paramInt2, paramInt3,
                paramString1, paramString2, paramString3);
        }

        public string GetStringFromPlatform(int msgId)
        {
            return _bridge == null ? "" : _bridge.CallStatic<string>("getStringFromPlatform", msgId);
        }

        private void OnPlatformMsg(PlatformMsg msg)
        {
            Debug.Log($"PlatMsgManager.OnPlatformMsg: {msg}");
        }
    }
}
