/*
 * Keeps the screens in a list used as a stack, with the top screen last. Pushing instantiates the
 * new screen under the object named Canvas and deactivates the screen below. Popping destroys the
 * top screen and calls Uncover on the screen beneath, which reactivates it and resends its screen
 * event. Each change tells MenuObserver the ID of the screen now in front, which it uses for
 * rate-dialog prompts. Escape is forwarded as the system back event.
 */
using System.Collections.Generic;
using Core.Events;
using Core.Utils;
using UnityEngine;

namespace UI
{
    // The stack of screens under the canvas: a covered screen is inactive until the one above is popped.
    public class ScreenManager : MonoSingleton<ScreenManager>
    {
        private List<Screen> m_screens = new List<Screen>();

        public Screen PushScreen(Screen prefab, ScreenID id = ScreenID.NONE)
        {
            Screen below = GetCurrentScreen();
            GameObject canvas = GameObject.Find("Canvas");
            // Falls back to the scene root when no object is named Canvas.
            Screen screen = canvas != null ? Instantiate(prefab, canvas.transform) : Instantiate(prefab);
            if (id != ScreenID.NONE)
            {
                // Only an id other than NONE replaces the one serialized on the prefab.
                screen.m_screenID = id;
            }
            m_screens.Add(screen);
            if (below != null)
            {
                below.gameObject.SetActive(false);
            }
            MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(screen.GetScreenID());
            return screen;
        }

        public void PopScreen()
        {
            if (m_screens.Count == 0)
            {
                return;
            }
            Screen top = m_screens[m_screens.Count - 1];
            m_screens.RemoveAt(m_screens.Count - 1);
            // An entry already destroyed elsewhere reads as null here, but it is still removed.
            if (top != null)
            {
                Destroy(top.gameObject);
            }
            Screen below = GetCurrentScreen();
            if (below != null)
            {
                below.Uncover();
                MonoSingleton<MenuObserver>.Instance.SetCurrentScreen(below.GetScreenID());
            }
        }

        public Screen GetCurrentScreen()
        {
            return m_screens.Count > 0 ? m_screens[m_screens.Count - 1] : null;
        }

        public int GetScreenStackCount()
        {
            return m_screens.Count;
        }

        // Bottom to top.
        public List<Screen> GetScreens()
        {
            // Returns a copy, so callers cannot change the stack.
            return new List<Screen>(m_screens);
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                GeneralEvents.SendSystemBackPressed();
            }
        }
    }
}
