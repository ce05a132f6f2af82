/*
 * Drives the game from a text script with no engine of its own. Main resets the player loop and
 * the save cache, loads the boot scene and runs one second of frames, then reads commands from
 * standard input. Execute maps each command to simulated input, elapsed time, application pause or
 * network reachability. Press finds a labelled target through Top, IsA, Under and Shows, then
 * calls a public method on it by reflection, and Show prints the screen stack, the open popups and
 * the visible texts. Every frame uses the same 1/60 s step, and a command that throws is printed
 * without stopping the loop.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Core.Utils;
using UI;
using UnityEngine;
using UnityEngine.UI;

// The host example: does the engine's part (boot scene, frames at 60 per second, taps, back key, pause,
// network state) and prints what is on screen. Commands come from standard input, one per line.
public static class Program
{
    /// <summary>
    /// Fixed delta for every simulated frame; Run turns seconds into a frame count with it.
    /// </summary>
    const float FRAME = 1f / 60f;

    public static void Main()
    {
        // The loop and the save cache are reset before the boot scene loads, so saved values are
        // read again from the file on first use.
        PlayerLoop.Reset();
        SaveDataManager.ResetCache();
        ScenePlaceholders.LoadBootScene();
        // Advances 60 frames before the first command is read.
        Run(1f);

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Splits on spaces and tabs and drops empty entries, so "press   OnPlay" gives two
            // tokens. Blank lines and lines starting with # are skipped without an echo.
            string[] a = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0 || a[0].StartsWith("#"))
            {
                continue;
            }
            // Echoes the trimmed command so each command's output follows it.
            Console.WriteLine("> " + line.Trim());
            if (a[0] == "quit")
            {
                break;
            }
            try
            {
                Execute(a);
            }
            catch (Exception e)
            {
                // Exceptions thrown inside a method that Press calls by reflection arrive wrapped
                // in TargetInvocationException; unwrapping reports the real exception and the
                // method that threw it.
                while (e is TargetInvocationException && e.InnerException != null)
                {
                    e = e.InnerException;
                }
                MethodBase at = e.TargetSite;
                Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message + (at != null ? " (in " + at.DeclaringType?.Name + "." + at.Name + ")" : ""));
            }
        }
    }

    static void Execute(string[] a)
    {
        switch (a[0])
        {
            case "press":
                // "press OnPlay" becomes Press("OnPlay", null, 0, null). A missing METHOD throws
                // an index exception, which Main prints.
                Press(a[1], a.Length > 2 ? a[2] : null, a.Length > 3 ? int.Parse(a[3]) : 0, a.Length > 4 ? a[4] : null);
                break;
            case "wait":
                // Invariant culture makes "0.5" parse the same on every machine; "wait 0.5" runs
                // 30 frames.
                Run(float.Parse(a[1], CultureInfo.InvariantCulture));
                break;
            case "back":
                // The key is marked down and then one frame runs, so code that polls input in that
                // frame sees it.
                Input.SimulateKeyDown(KeyCode.Escape);
                PlayerLoop.Frame(FRAME);
                break;
            case "pause":
            case "resume":
                // pause and resume share this branch; the flag is true only for "pause".
                PlayerLoop.SendApplicationPause(a[0] == "pause");
                break;
            case "offline":
                // Only the reachability value changes; the game sees it on its next check.
                Application.internetReachability = NetworkReachability.NotReachable;
                break;
            case "online":
                Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
                break;
            case "show":
                Show();
                break;
            default:
                Console.WriteLine("error: unknown command '" + a[0] + "' (press METHOD [TYPE [N [ARG]]], wait S, back, pause, resume, offline, online, show, quit)");
                break;
        }
    }

    static void Run(float seconds)
    {
        // Rounded, not truncated: 0.5 s gives 30 frames and 0.01 s gives 1 (0.6 rounds up), but
        // 0.005 s gives 0 (0.3 rounds down).
        int frames = (int)Math.Round(seconds * 60f);
        for (int i = 0; i < frames; i++)
        {
            PlayerLoop.Frame(FRAME);
        }
    }

    static Component Top()
    {
        // The last entry of the open-popup list counts as topmost; with no popup open, the current
        // screen is the top.
        List<PopupBase> popups = PopupBase.GetOpenPopups();
        if (popups.Count > 0)
        {
            return popups[popups.Count - 1];
        }
        return ScreenManager.Instance.GetCurrentScreen();
    }

    static bool IsA(Type t, string name)
    {
        // Compares simple type names up the base chain, so "Screen" matches any subclass of a type
        // named Screen. Generic bases carry names such as "MonoSingleton`1".
        for (; t != null; t = t.BaseType)
        {
            if (t.Name == name)
            {
                return true;
            }
        }
        return false;
    }

    static bool Under(Transform t, Transform parent)
    {
        // Also true when t is parent itself.
        for (; t != null; t = t.parent)
        {
            if (t == parent)
            {
                return true;
            }
        }
        return false;
    }

    // Whether a text under c that the player sees reads label.
    static bool Shows(Component c, string label)
    {
        foreach (Text t in c.GetComponentsInChildren<Text>())
        {
            // A substring match on active texts only, so "[OnPlay]" inside a longer text still
            // matches.
            if (t.gameObject.activeInHierarchy && t.text != null && t.text.Contains(label))
            {
                return true;
            }
        }
        return false;
    }

    // A tap on what is on screen: without TYPE, a button of the top popup/screen labelled [METHOD]; with TYPE, the N-th
    // active TYPE widget (labelled [METHOD TYPE]) or cell (its On...Pressed handler) on the top popup/screen or over it.
    // Managers, screens and popups are not reached by TYPE. ARG is the value the button passes (e.g. a slot index).
    static void Press(string method, string type, int n, string arg)
    {
        Component top = Top();
        Component target = null;
        if (type == null)
        {
            // Without TYPE the top popup or screen itself is the target, but only if one of its
            // visible texts contains "[METHOD]".
            target = top != null && Shows(top, "[" + method + "]") ? top : null;
        }
        else
        {
            // n counts down over matching components in the order FindObjectsOfType yields them.
            // The post-decrement compares before decrementing, so N=1 picks the second match.
            foreach (UnityEngine.Object o in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                if (IsA(o.GetType(), type) && n-- == 0)
                {
                    target = (Component)o;
                    break;
                }
            }
            // A target counts as on screen if it sits under the top, or under a different root
            // such as an overlay drawn outside the top's canvas.
            bool onScreen = target != null && top != null && (Under(target.transform, top.transform) || target.transform.root != top.transform.root);
            bool cell = target != null && (IsA(target.GetType(), "TableViewCell") || IsA(target.GetType(), "LevelSelectCellBase")) && method.StartsWith("On") && method.EndsWith("Pressed");
            // Managers (MonoSingleton subclasses), screens and popups are refused by type. Any
            // other target must be on screen and be either a cell called with an On...Pressed
            // method or a widget showing "[METHOD TYPE]".
            if (!onScreen || IsA(target.GetType(), "MonoSingleton`1") || IsA(target.GetType(), "Screen") || IsA(target.GetType(), "PopupBase") || !(cell || Shows(target, "[" + method + " " + type + "]")))
            {
                target = null;
            }
        }
        if (target == null || !target)
        {
            Console.WriteLine("error: no " + (type ?? "button") + " showing " + method + " on screen");
            return;
        }
        MethodInfo m = null;
        // Among overloads, the one with the fewest parameters wins; on a tie the first one found
        // is kept.
        foreach (MethodInfo c in target.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
        {
            if (c.Name == method && (m == null || c.GetParameters().Length < m.GetParameters().Length))
            {
                m = c;
            }
        }
        if (m == null)
        {
            Console.WriteLine("error: " + target.GetType().Name + " has no public " + method);
            return;
        }
        ParameterInfo[] ps = m.GetParameters();
        object[] args = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
        {
            Type pt = ps[i].ParameterType;
            // ARG, if given, is converted to the first parameter's type with invariant culture
            // (for example "2" to int 2), and a failed conversion throws to Main. Other parameters
            // take their declared default, or zero or null when they have none.
            args[i] = i == 0 && arg != null ? Convert.ChangeType(arg, pt, CultureInfo.InvariantCulture) : ps[i].HasDefaultValue ? ps[i].DefaultValue : (pt.IsValueType ? Activator.CreateInstance(pt) : null);
        }
        // The tap is simulated before the call so the handler can observe it, then one frame runs.
        Input.SimulateTap();
        m.Invoke(target, args);
        PlayerLoop.Frame(FRAME);
    }

    static string Clean(string s)
    {
        // Multi-line texts print on one line, with " | " in place of each line break.
        return (s ?? "").Replace("\n", " | ");
    }

    // The screen stack, the open popups, then the active texts of the top popup/screen and of anything drawn over the canvas.
    static void Show()
    {
        List<string> names = new List<string>();
        // Screens are listed in the order GetScreens returns them, joined with " > ".
        foreach (UI.Screen s in ScreenManager.Instance.GetScreens())
        {
            names.Add(s.name);
        }
        Console.WriteLine("screens: " + string.Join(" > ", names));
        names.Clear();
        foreach (PopupBase p in PopupBase.GetOpenPopups())
        {
            names.Add(p.name);
        }
        Console.WriteLine("popups: " + (names.Count > 0 ? string.Join(", ", names) : "none"));
        Component top = Top();
        // The first pass prints only texts under the top. Remembering the top's root lets the
        // second pass skip every text on that canvas, including those of other screens there.
        Transform canvas = top ? top.transform.root : null;
        if (top)
        {
            foreach (Text t in top.GetComponentsInChildren<Text>())
            {
                if (!string.IsNullOrEmpty(t.text))
                {
                    Console.WriteLine("  " + Clean(t.text));
                }
            }
        }
        foreach (Text t in UnityEngine.Object.FindObjectsOfType<Text>())
        {
            // Texts under other roots are prefixed with their root's name; with no top, canvas is
            // null and every text prints here.
            if (t.transform.root != canvas && !string.IsNullOrEmpty(t.text))
            {
                Console.WriteLine("  [" + t.transform.root.name + "] " + Clean(t.text));
            }
        }
    }
}
