/*
 * Fills the TextMeshPro text on the same GameObject once, in Awake, with app, resource and video
 * versions and the client GUID.
 */
using TMPro;
using UnityEngine;

namespace Game.Scripts.Main.Component
{
    public class VersionInfoComponent : MonoBehaviour
    {
        private TextMeshProUGUI _text;

        void Awake()
        {
            _text = GetComponent<TextMeshProUGUI>();
            _text.text = "App:" + Application.version + "-Res:" + AppData.ResVersion + "-Video:" + AppData.VideoVersion + "-Guid:" + AppData.ClientGuid;
        }
    }
}
