/*
 * Takes JSON strings passed to OnMessage, parses each into a PlatformMsg and queues it; Update
 * drains the queue every frame and hands each message to the callback set by SetOnPlatform.
 * DontDestroyOnLoad keeps the object across scene loads.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

namespace Game.Scripts.Main.Platform
{
    public class PlatformComponent : MonoBehaviour
    {
        readonly Queue<PlatformMsg> _msgQueue = new();
        
        private Action<PlatformMsg> OnPlatform { get; set; }

        void Awake()
        {
            DontDestroyOnLoad(gameObject);
        }

        public void SetOnPlatform(Action<PlatformMsg> onPlatform)
        {
            OnPlatform = onPlatform;
        }
        
        protected void OnMessage(string param)
        {
            JsonData jd = JsonMapper.ToObject(param);
            // Enqueue runs only after all seven fields convert, so a field that fails to convert
            // leaves the queue unchanged.
            _msgQueue.Enqueue(new PlatformMsg
            {
                MsgId = (int)jd["MsgId"],
                ParamInt1 = (int)jd["ParamInt1"],
                ParamInt2 = (int)jd["ParamInt2"],
                ParamInt3 = (int)jd["ParamInt3"],
                ParamString1 = (string)jd["ParamString1"],
                ParamString2 = (string)jd["ParamString2"],
                ParamString3 = (string)jd["ParamString3"]
            });
        }

        void Update()
        {
            while (_msgQueue.Count > 0)
            {
                var msg = _msgQueue.Dequeue();
                Debug.Log($"PlatformScript.Update: {msg}");
                // With no callback set, messages are still dequeued and dropped.
                OnPlatform?.Invoke(msg);
            }
        }
    }
}
