// Stand-in for device services: storage permission, local notifications, the native rate dialog,
// the camera frame grab and web downloads (there is no network here).
using System;
using Core.Utils;
using UnityEngine;

public class DeviceSettingsManager : MonoSingleton<DeviceSettingsManager>
{
    public class DeviceSettings
    {
        private bool m_asked;

        // The stand-in device grants the permission once it has been asked for.
        public bool HasStoragePermission()
        {
            return m_asked;
        }

        public void RequestStoragePermision(string title, string body, string ok)
        {
            m_asked = true;
            Console.WriteLine("Device: storage permission asked: " + title);
        }
    }

    private DeviceSettings m_settings;

    public DeviceSettings Settings
    {
        get { return m_settings ?? (m_settings = new DeviceSettings()); }
    }
}

public static class NativeRateDialog
{
    public static void Show()
    {
        Console.WriteLine("Device: rate dialog shown");
    }
}

public static class WebDownload
{
    public static void Get(string url, Action<byte[]> ok, Action<string> fail)
    {
        if (fail != null)
        {
            fail("no network");
        }
    }
}

namespace Core.Notifications
{
    public class Notification : MonoBehaviour
    {
    }

    public class NotificationRefresher : MonoSingleton<NotificationRefresher>
    {
        public void SendLocalNotification(string id, string category)
        {
            Console.WriteLine("Notification: " + id + " (" + category + ")");
        }

        // Read notifications hide their badges.
        public void SetNotificationsRead(Notification[] notifications)
        {
            if (notifications == null)
            {
                return;
            }
            foreach (Notification notification in notifications)
            {
                if (notification != null)
                {
                    notification.gameObject.SetActive(false);
                }
            }
        }
    }
}

namespace Utils
{
    public class RenderCameraWorld : MonoSingleton<RenderCameraWorld>
    {
        private int m_width;
        private int m_height;

        public WaitForEndOfFrame SetupCapture(int width, int height)
        {
            m_width = width;
            m_height = height;
            return new WaitForEndOfFrame();
        }

        // No renderer: the grabbed frame is blank.
        public Texture2D RetrieveTexture()
        {
            return new Texture2D(m_width, m_height);
        }
    }
}
