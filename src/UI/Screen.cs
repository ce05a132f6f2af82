using UnityEngine;

namespace UI
{
    // Base of every full screen. ScreenManager keeps the screens in a stack; only the top one is active.
    public class Screen : MonoBehaviour
    {
        [SerializeField] internal ScreenID m_screenID;

        protected virtual void Awake()
        {
        }

        protected virtual void Start()
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void Update()
        {
        }

        // The screen above this one was popped.
        protected virtual void OnReEnable()
        {
        }

        public virtual void SendScreenEvent()
        {
        }

        public virtual void OnBackPressed()
        {
        }

        public virtual ScreenID GetScreenID()
        {
            return m_screenID;
        }

        internal void Uncover()
        {
            gameObject.SetActive(true);
            OnReEnable();
            SendScreenEvent();
        }
    }
}
