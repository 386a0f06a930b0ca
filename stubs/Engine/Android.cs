// Stand-in for UnityEngine.Android and the Java bridge: AndroidJavaClass calls the public static
// methods of the C# class in these stubs whose full name is the Java class name.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class AndroidJavaClass
    {
        private readonly Type _type;

        public AndroidJavaClass(string className)
        {
            _type = Object.FindType(className) ?? throw new TypeLoadException($"java class {className} not found");
        }

        public void CallStatic(string methodName, params object[] args) => Call(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args) => (T)Call(methodName, args);

        private object Call(string methodName, object[] args) =>
            _type.GetMethod(methodName, BindingFlags.Public | BindingFlags.Static)!.Invoke(null, args);
    }
}

namespace UnityEngine.Android
{
    /// <summary>A granted set; a request grants, as a user who taps Allow.</summary>
    public static class Permission
    {
        public const string ExternalStorageRead = "android.permission.READ_EXTERNAL_STORAGE";
        public const string ExternalStorageWrite = "android.permission.WRITE_EXTERNAL_STORAGE";
        private static readonly HashSet<string> Granted = new();

        public static bool HasUserAuthorizedPermission(string permission) => Granted.Contains(permission);

        public static void RequestUserPermissions(string[] permissions)
        {
            Debug.Log("Permission request: " + string.Join(", ", permissions));
            Granted.UnionWith(permissions);
        }
    }
}

namespace com.platform.sdk
{
    using UnityEngine;

    /// <summary>
    /// Stand-in for the native SDK side (QQ, WeChat, Alipay, Apple, GDT). No SDK is here: logins and
    /// auth fail, payments answer unpaid, shares fail, GDT calls get no answer, queries answer
    /// "false". Answers use the project's CrossPlatformCmd numbers.
    /// </summary>
    public static class PlatformBridge
    {
        // request id -> (answer id, result code)
        private static readonly Dictionary<int, (int answer, int code)> Answers = new()
        {
            [101] = (10, 1), // QQ login: failed
            [102] = (11, 0), // QQ share: failed
            [201] = (20, 1), // WeChat login: failed
            [202] = (22, 0), // WeChat share: failed
            [203] = (21, 0), // WeChat pay: failed
            [301] = (31, 0), // Alipay: cancelled
            [302] = (30, 0), // Alipay auth: cancelled
            [303] = (31, 0), // Alipay sandbox: cancelled
            [401] = (50, 0), // Apple pay: cancelled or failed
            [402] = (55, 1), // Apple login: failed
        };

        public static void sendUnityMessageToPlatform(int msgId, int paramInt1, int paramInt2, int paramInt3,
            string paramString1, string paramString2, string paramString3)
        {
            Debug.Log($"native side: request {msgId} ({paramString1})");
            if (!Answers.TryGetValue(msgId, out var a)) return;
            UnitySendMessage("PlatformComponent", "OnMessage", System.Text.Json.JsonSerializer.Serialize(new
            {
                MsgId = a.answer, ParamInt1 = a.code, ParamInt2 = 0, ParamInt3 = 0,
                ParamString1 = paramString1 ?? "", ParamString2 = "", ParamString3 = "",
            }));
        }

        public static string getStringFromPlatform(int msgId) => "false";

        public static void UnitySendMessage(string objectName, string methodName, string message) =>
            GameObject.Find(objectName)?.SendMessage(methodName, message);
    }
}
