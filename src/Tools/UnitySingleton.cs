/*
 * Provides one component per type: it reuses an instance found in the scene or creates a hidden
 * object for it, and Awake keeps the first instance and destroys later ones.
 */
using UnityEngine;

namespace Game.Scripts.Main.Tools
{
    public class UnitySingleton<T> : MonoBehaviour where T : UnityEngine.Component
    {
        private static T _instance;

        public static T Instance
        {
            get
            {
                if (_instance != null) return _instance;
                _instance = FindObjectOfType(typeof(T)) as T;
                if (_instance != null) return _instance;

                // The hidden object is never saved. AddComponent runs Awake straight away, and
                // Awake has already set _instance before it is assigned again below.
                var go = new GameObject
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
                _instance = go.AddComponent(typeof(T)) as T;
                return _instance;
            }
        }

        protected virtual bool IsDontDestroyOnLoad => true;

        private void Awake()
        {
            if (IsDontDestroyOnLoad)
            {
                DontDestroyOnLoad(gameObject);
            }

            if (!_instance)
            {
                _instance = this as T;
            }
            else if (_instance != this)
            {
                // A duplicate schedules its own object for destruction, but OnAwake below still
                // runs on it.
                Destroy(gameObject);
            }

            OnAwake();
        }

        protected virtual void OnAwake()
        {
        }
    }
}
