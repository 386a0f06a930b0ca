/*
 * Privacy consent panel that LoadHotUpdate shows when no consent is stored. Accepting stores the
 * consent key and starts the update through LoadHotUpdate, then hides the panel. Declining opens a
 * second prompt that can go back or quit the app, and two buttons open the policy pages. Start
 * adds a listener to every button without a null check, so all six must be assigned.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Game.Scripts.Main
{
    public class PrivacyTips : MonoBehaviour
    {
        public Button btn_privacy;
        public Button btn_childprivacy;
        public Button btn_left;
        public Button btn_right;
        public GameObject senconTips;
        public Button btn_Back;
        public Button btn_quit;
        string url = "https://www.privacy-site.example/privacy-policy/";
        string childUrl = "https://www.privacy-site.example/privacy-policy/child/";
        public LoadHotUpdate loadHotUpdate;
        int state = 0;
        void Start()
        {
            btn_left.onClick.AddListener(OnSkipGame);
            btn_right.onClick.AddListener(OnClick);
            btn_privacy.onClick.AddListener(OnClickPrivacy);
            btn_childprivacy.onClick.AddListener(OnClickChildPrivacy);
            btn_Back.onClick.AddListener(OnBackPrivacy);
            btn_quit.onClick.AddListener(OnCloseGame);
        }

        void OnSkipGame()
        {
            senconTips.SetActive(true);
        }
        void OnBackPrivacy()
        {
            senconTips.SetActive(false);
        }
        void OnCloseGame()
        {
            Application.Quit();
        }
        void OnClickPrivacy()
        {
            Application.OpenURL(url);
        }
        void OnClickChildPrivacy()
        {
            Application.OpenURL(childUrl);
        }
        void OnClick()
        {

            // Storing 1 under the same key that LoadHotUpdate.OnCheckPrivacy reads means the next
            // launch skips this panel.
            PlayerPrefs.SetInt(Application.productName + "Pricacy", 1);
            if (loadHotUpdate)
            {
                loadHotUpdate.OnStartOnInitUpdate();
            }
            gameObject.SetActive(false);
        }
    }
}
