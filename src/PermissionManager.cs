/*
 * Android storage-permission helper kept as a single instance through UnitySingleton.
 * RequestStoragePermission asks for both read and write access, but only when write access is not
 * yet granted. ShowExplanationDialog only logs a message and then runs the callback.
 */
using Game.Scripts.Main.Tools;
using UnityEngine;
using UnityEngine.Android;
using YooAsset;

namespace Game.Scripts.Main
{
    public class PermissionManager : UnitySingleton<PermissionManager>
    {
        public static bool PerMission;
        public void RequestStoragePermission()
        {
            bool hasPermission = Permission.HasUserAuthorizedPermission(Permission.ExternalStorageWrite);
            if (!hasPermission)
            {
                Permission.RequestUserPermissions(new string[] { Permission.ExternalStorageRead,Permission.ExternalStorageWrite });
            }
        }

        public void ShowExplanationDialog(System.Action callback)
        {
            Debug.Log("需要存储权限来保存游戏进度和资源");
            callback?.Invoke();
        }
    }
}
