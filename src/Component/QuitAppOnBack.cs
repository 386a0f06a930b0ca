/*
 * Polls input every frame and closes the application on the frame the back key goes down; holding
 * the key does not trigger again.
 */
using UnityEngine;

namespace Game.Scripts.Main.Component
{
    public class QuitAppOnBack : MonoBehaviour
    {
        // 在脚本开始时调用
        void Start()
        {
        }

        // 在每一帧更新
        void Update()
        {
            // 仅在Android平台生效
            if (Application.platform == RuntimePlatform.Android)
            {
                // 检测返回键（Android的返回键映射到ESC）
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    Application.Quit();
                }
            }
        }
    }
}
