using UnityEngine;

namespace Core.Utils
{
    // One component of T: the one found in the scene, or a new object holding it.
    public class MonoSingleton<T> : MonoBehaviour where T : MonoBehaviour
    {
        private static T s_instance;

        public static T Instance
        {
            get
            {
                if (s_instance == null)
                {
                    T[] found = FindObjectsOfType<T>();
                    s_instance = found.Length > 0 ? found[0] : new GameObject(typeof(T).Name).AddComponent<T>();
                }
                return s_instance;
            }
        }

        // Forces the creation of the instance.
        public void Touch()
        {
        }
    }
}
