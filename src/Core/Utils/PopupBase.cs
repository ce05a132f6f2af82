/*
 * Base of every popup. ShowPopup loads a prefab from Resources, instantiates it under the object
 * named Canvas (or at the scene root if there is none) and stores the callback on the new popup.
 * GetOpenPopups collects every active popup not marked closed, and Close marks a popup and
 * destroys it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Utils
{
    // Base of every popup: loaded from Resources and shown under the canvas, over the screens.
    public class PopupBase : MonoBehaviour
    {
        protected Action<int> m_callback;

        private bool m_closed;

        public static T ShowPopup<T>(string path, Action<int> callback = null) where T : PopupBase
        {
            GameObject prefab = Resources.Load<GameObject>(path);
            if (prefab == null)
            {
                // A missing prefab is logged and null is returned, so callers must check the
                // result.
                Debug.Log("Popup not found: " + path);
                return null;
            }
            GameObject canvas = GameObject.Find("Canvas");
            GameObject instance = canvas != null ? Instantiate(prefab, canvas.transform) : Instantiate(prefab);
            T popup = instance.GetComponent<T>();
            popup.m_callback = callback;
            return popup;
        }

        public static bool IsTherePopupActive()
        {
            return GetOpenPopups().Count > 0;
        }

        // Popups shown and not closed, in the order they opened.
        public static List<PopupBase> GetOpenPopups()
        {
            List<PopupBase> open = new List<PopupBase>();
            foreach (PopupBase popup in FindObjectsOfType<PopupBase>())
            {
                if (!popup.m_closed && popup.gameObject.activeInHierarchy)
                {
                    open.Add(popup);
                }
            }
            return open;
        }

        public void Close()
        {
            // The flag hides the popup from GetOpenPopups at once, since Unity's Destroy takes
            // effect only at the end of the frame.
            m_closed = true;
            Destroy(gameObject);
        }

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnDestroy()
        {
        }
    }
}
