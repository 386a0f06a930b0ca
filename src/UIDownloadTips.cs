/*
 * Download confirmation dialog driven by YooUpdateManager's shared static state. Start fills in
 * the message once, either a storage-full notice or a size prompt in megabytes. OnStorageSpaceFull
 * must therefore be called before Start to change the message. Confirm starts the download and
 * destroys the dialog. Close quits the app during the default-package download; otherwise it
 * cancels the download and resets the shared download state.
 */
using UnityEngine;
using UnityEngine.UI;
using YooAsset;
using TMPro;
using UnityEngine.SceneManagement;

namespace Game.Scripts.Main
{
    public class UIDownloadTips : MonoBehaviour
    {
        public Button btn_close;
        public Button btn_confirm;
        public TextMeshProUGUI tx_desc;
        private bool isStorageFull; //磁盘是否已满

        private void Awake()
        {
            btn_close.onClick.AddListener(OnClickClose);
            btn_confirm.onClick.AddListener(OnConfirm);
        }
        void Start()
        {
            OnRefresh();
        }

        /// <summary>
        /// 刷新
        /// </summary>
        void OnRefresh()
        {
            // Hides close and rewires confirm to the close handler, so the only remaining action
            // leaves the download.
            if (isStorageFull)
            {
                btn_close.gameObject.SetActive(false);
                btn_close.onClick.RemoveAllListeners();
                btn_confirm.onClick.RemoveAllListeners();
                btn_confirm.onClick.AddListener(OnClickClose);

                tx_desc.text = $"磁盘空间已满，请清理后再试";

                return;
            }

            // Converts bytes to megabytes: for example, 5,242,880 bytes become 5.00.
            double mb = YooUpdateManager.TotalDownloadBytes / 1024.0 / 1024.0;

            string content = "";
            if (YooUpdateManager.hotUpdate)
            {
                content = $"是否下载{mb:F2}Mb资源";
            }
            else
            {
                string sizeText = $"此章节大小：{mb:F2}Mb，是否下载？";

                string updateText = $"此章节有更新，是否下载{mb:F2}Mb资源？";

                // A stored PlayerPrefs key named after the package selects the update wording;
                // otherwise the size wording is shown.
                content = PlayerPrefs.HasKey(YooUpdateManager.packageName) ? updateText : sizeText;
            }

            if (tx_desc)
            {
                tx_desc.text = content;
            }

        }

        public void OnStorageSpaceFull()
        {
            isStorageFull = true;
        }
        void OnClickClose()
        {
            // During the default-package download, closing exits the app instead of cancelling.
            if (YooUpdateManager.downloadType == YooUpdateManager.DownloadType.DefaultPackage)
            {
                Application.Quit();
                return;
            }
            // Here YooUpdateManager.downloader must be non-null. After cancelling it, the shared
            // flags are reset and deletePackage is set for LoadHotUpdate.
            YooUpdateManager.downloader.CancelDownload();
            YooUpdateManager.downloader = null;
            
            YooUpdateManager._startDownloading = true;
            YooUpdateManager.downloadState = YooUpdateManager.DownloadState.DownloadEnd;
            YooUpdateManager.packageName = "";
            LoadHotUpdate.deletePackage = true;
            Destroy(gameObject);
        }

        void OnConfirm()
        {
            // The dialog destroys itself right after starting the download and does not track its
            // progress.
            YooUpdateManager.StartDownload();
            
            Destroy(gameObject);
        }
    }
}
