/*
 * Creates one shared T on first access, using double-checked locking so that concurrent first
 * reads still construct it only once.
 */
namespace Game.Scripts.Main.Tools
{
    public abstract class Singleton<T> where T : new()
    {
        private static readonly object Lock = new object();
        private static T _instance;

        public static T Instance
        {
            get
            {
                // This first check skips the lock once the instance exists.
                if (_instance != null) return _instance;
                lock (Lock)
                {
                    if (_instance == null) _instance = new T();
                }

                return _instance;
            }
        }
    }
}
