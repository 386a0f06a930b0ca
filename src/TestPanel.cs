/*
 * Holds the inspector fields for a five-setting panel: API, WS, Res, ResVersion and VideoVersion.
 * Each setting has an input field and a dropdown, plus a matching index and custom string. There
 * is also a confirm button and a stored launch action; the class declares no methods that act on
 * them.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = System.Object;

namespace Game.Scripts.Main
{
    public class TestPanel : MonoBehaviour
    {
        public TMP_InputField InputAPI;
        public TMP_Dropdown DropAPI;

        public TMP_InputField InputWS;
        public TMP_Dropdown DropWS;

        public TMP_InputField InputRes;
        public TMP_Dropdown DropRes;

        public TMP_InputField InputResVersion;
        public TMP_Dropdown DropResVersion;

        public TMP_InputField InputVideoVersion;
        public TMP_Dropdown DropVideoVersion;

        public Button BtnConfirm;
        
        private System.Action _launch;
        
        // api默认选项
        private int _indexAPI; 
        private int _indexWS;
        
        private int _indexRes;
        
        private int _indexResVersion;
        
        private int _indexVideoVersion;

        private string _customAPI;
        private string _customWS;
        private string _customRes;
        private string _customResVersion;
        private string _customVideoVersion;

    }
    
}
