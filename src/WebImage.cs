/*
 * Downloads an image and loads it into a texture. Requests still in flight are tracked in a static
 * map by key, which is the URL when no key is given. Starting a request under a key that is
 * already pending marks the older request cancelled, so its callbacks are dropped when its
 * download returns. Finish removes a completed request from the map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

// An image download. Requests are keyed, so a newer request or CancelRequest drops the older one.
public class WebImage
{
    public class ServerImage
    {
        public Texture2D texture;
    }

    private static Dictionary<string, WebImage> s_pending = new Dictionary<string, WebImage>();

    private bool m_cancelled;

    public WebImage(string url, Action<ServerImage> onSuccess, Action<string> onFail, string key)
    {
        key = key ?? url;
        CancelRequest(key);
        s_pending[key] = this;
        WebDownload.Get(url, bytes =>
        {
            if (!Finish(key))
            {
                return;
            }
            // LoadImage replaces the texture's size with the decoded image's, so the 0 by 0 start
            // is not kept.
            Texture2D texture = new Texture2D(0, 0);
            if (!texture.LoadImage(bytes))
            {
                onFail?.Invoke("not a PNG image");
            }
            else
            {
                onSuccess?.Invoke(new ServerImage { texture = texture });
            }
        }, error =>
        {
            if (Finish(key) && onFail != null)
            {
                onFail(error);
            }
        });
    }

    public static void CancelRequest(string key)
    {
        WebImage request;
        if (key != null && s_pending.TryGetValue(key, out request))
        {
            request.m_cancelled = true;
            s_pending.Remove(key);
        }
    }

    // FNV-1a, 64 bits, over the UTF-8 bytes: a stable name for a downloaded image.
    public static long GetHashCodeInt64(string text)
    {
        ulong hash = 14695981039346656037UL;
        foreach (byte b in Encoding.UTF8.GetBytes(text ?? ""))
        {
            // unchecked keeps the multiply wrapping modulo 2^64 even in a checked build.
            hash = unchecked((hash ^ b) * 1099511628211UL);
        }
        // Reinterprets the bits, so a hash with the top bit set comes out negative.
        return unchecked((long)hash);
    }

    // False when the request was cancelled meanwhile.
    private bool Finish(string key)
    {
        if (m_cancelled)
        {
            return false;
        }
        s_pending.Remove(key);
        return true;
    }
}
