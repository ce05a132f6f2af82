using System;
using UnityEngine;

namespace Core.Utils
{
    // Base of views that fetch images from the web.
    public class RequestBaseBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        // The key names the request, so WebImage.CancelRequest(key) can drop it.
        protected WebImage ImageRequest(string url, Action<WebImage.ServerImage> onSuccess, Action<string> onFail, Action<float> onProgress, string key)
        {
            return new WebImage(url, onSuccess, onFail, key);
        }
    }
}
