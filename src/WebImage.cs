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

    public WebImage(string url, Action<ServerImage> onSuccess, Action<string> onFail, Action<float> onProgress, string key)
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
            if (onProgress != null)
            {
                onProgress(1f);
            }
            Texture2D texture = ReadPng(bytes);
            if (texture == null)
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
            hash = unchecked((hash ^ b) * 1099511628211UL);
        }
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

    // A texture sized from the PNG header (width and height at bytes 16 and 20, big-endian).
    private static Texture2D ReadPng(byte[] bytes)
    {
        if (bytes == null || bytes.Length < 24 || bytes[1] != 'P' || bytes[2] != 'N' || bytes[3] != 'G')
        {
            return null;
        }
        int width = (bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19];
        int height = (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23];
        return new Texture2D(width, height);
    }
}
