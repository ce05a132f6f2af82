// Stand-in for the Unity engine: the player loop (frames, messages, coroutines, 2D triggers, destroys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait { NextFrame, Seconds, EndOfFrame, Child }

        internal readonly MonoBehaviour m_owner;
        private readonly IEnumerator m_routine;
        private Wait m_wait;
        private double m_until;
        private int m_yieldFrame;
        private Coroutine m_child;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_owner = owner;
            m_routine = routine;
        }

        internal bool AtEndOfFrame => !m_done && m_wait == Wait.EndOfFrame;

        internal bool Ready()
        {
            if (m_done || Time.frameCount <= m_yieldFrame) return false;
            return m_wait == Wait.NextFrame || m_wait == Wait.Seconds && Time.s_time >= m_until - 1e-6 || m_wait == Wait.Child && m_child.m_done;
        }

        internal void Step()
        {
            while (!m_done)
            {
                if (m_owner == null || !m_owner.m_gameObject.Live) { Stop(); return; }
                bool more;
                try { more = m_routine.MoveNext(); }
                catch (Exception e) { PlayerLoop.Report(e); more = false; }
                if (m_done) return;
                if (!more) { Finish(); return; }
                if (Yield(m_routine.Current)) return;
            }
        }

        // Returns false when the routine should go on at once (a finished child).
        private bool Yield(object y)
        {
            m_yieldFrame = Time.frameCount;
            m_wait = Wait.NextFrame;
            if (y is WaitForSeconds w) { m_wait = Wait.Seconds; m_until = Time.s_time + w.m_seconds; }
            else if (y is WaitForEndOfFrame) m_wait = Wait.EndOfFrame;
            else if (y is Coroutine || y is IEnumerator)
            {
                Coroutine c = y as Coroutine ?? PlayerLoop.StartCoroutine(m_owner, (IEnumerator)y);
                if (c == null || c.m_done) return false;
                m_wait = Wait.Child;
                m_child = c;
            }
            return true;
        }

        private void Finish()
        {
            m_done = true;
            PlayerLoop.s_coroutines.Remove(this);
            foreach (Coroutine w in PlayerLoop.s_coroutines.ToArray()) if (!w.m_done && w.m_child == this) w.Step();
        }

        internal void Stop()
        {
            m_done = true;
            PlayerLoop.s_coroutines.Remove(this);
        }
    }

    public static class PlayerLoop
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static readonly List<MonoBehaviour> s_pendingStarts = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        internal static readonly List<Object> s_destroyQueue = new List<Object>();
        private static HashSet<(int, int)> s_overlaps = new HashSet<(int, int)>();
        private static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

        // Stand-in extra: runs one frame of dt seconds.
        public static void Frame(float dt)
        {
            Time.Advance(dt);
            Input.BeginFrame();
            MonoBehaviour[] starts = s_pendingStarts.ToArray();
            s_pendingStarts.Clear();
            foreach (MonoBehaviour mb in starts)
            {
                if (!mb.m_live || mb.m_started || mb.m_destroyed) continue;
                mb.m_started = true;
                Send(mb, "Start");
            }
            foreach (MonoBehaviour mb in s_behaviours.ToArray()) if (mb.m_live && mb.m_started && !mb.m_destroyed) Send(mb, "Update");
            // Triggers are checked after Update here, and FixedUpdate and LateUpdate are never
            // sent. In Unity, OnTriggerEnter2D comes from the physics step before Update, and
            // LateUpdate follows Update.
            CheckTriggers();
            foreach (Coroutine c in s_coroutines.ToArray()) if (c.Ready()) c.Step();
            foreach (Coroutine c in s_coroutines.ToArray()) if (c.AtEndOfFrame) c.Step();
            while (s_destroyQueue.Count > 0)
            {
                Object[] queue = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (Object o in queue) DestroyNow(o);
            }
            s_objects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
            Input.EndFrame();
        }

        // Stand-in extra: destroys everything without messages and clears all engine state.
        public static void Reset()
        {
            foreach (Object o in Object.s_all) o.m_destroyed = true;
            Object.s_all.Clear();
            Object.s_nextId = 0;
            s_objects.Clear();
            s_behaviours.Clear();
            s_pendingStarts.Clear();
            s_coroutines.Clear();
            s_destroyQueue.Clear();
            s_overlaps.Clear();
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            PlayerPrefs.Reset();
            Application.Reset();
            Debug.unityLogger.logEnabled = true;
        }

        // Stand-in extra: OnApplicationPause(paused) to every active MonoBehaviour.
        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (!mb.m_destroyed && mb.m_awoken && mb.m_gameObject.Live) Send(mb, "OnApplicationPause", paused);
        }

        internal static void Send(object target, string message, params object[] args)
        {
            Type type = target.GetType();
            if (!s_methods.TryGetValue((type, message), out MethodInfo method))
            {
                for (Type t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                    foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (m.Name == message && m.GetParameters().Length == args.Length) { method = m; break; }
                s_methods[(type, message)] = method;
            }
            if (method == null) return;
            try { method.Invoke(target, args); }
            catch (TargetInvocationException e) { Report(e.InnerException); }
        }

        // Exceptions in messages and coroutines are logged and the loop goes on, as in the engine.
        internal static void Report(Exception e) => Console.Error.WriteLine("Exception: " + e);

        internal static void ActivationChanged(GameObject go, bool wasLive)
        {
            bool now = go.Live;
            if (!wasLive && now) Activate(go);
            else if (wasLive && !now) Deactivate(go);
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed && go.Live) mb.Wake();
            foreach (Transform t in go.m_transform.m_children.ToArray())
                if (t.m_gameObject.m_activeSelf && go.Live) Activate(t.m_gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_destroyed) continue;
                StopCoroutines(mb);
                if (mb.m_live) mb.GoDead();
            }
            foreach (Transform t in go.m_transform.m_children.ToArray())
                if (t.m_gameObject.m_activeSelf) Deactivate(t.m_gameObject);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!owner.m_gameObject.Live)
            {
                Console.Error.WriteLine("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(owner, routine);
            s_coroutines.Add(c);
            c.Step();
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines.ToArray()) if (ReferenceEquals(c.m_owner, owner)) c.Stop();
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.Live) Deactivate(go);
                SendDestroy(go);
                go.m_transform.Detach();
                MarkDestroyed(go);
            }
            else if (obj is Component c && !(c is Transform))
            {
                if (c is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    if (mb.m_live) mb.GoDead();
                    if (mb.m_awoken) Send(mb, "OnDestroy");
                }
                c.m_gameObject.m_components.Remove(c);
                c.m_destroyed = true;
                Object.s_all.Remove(c);
            }
            else if (!(obj is Transform))
            {
                obj.m_destroyed = true;
                Object.s_all.Remove(obj);
            }
        }

        private static void SendDestroy(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray()) if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) Send(mb, "OnDestroy");
            foreach (Transform t in go.m_transform.m_children.ToArray()) SendDestroy(t.m_gameObject);
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            Object.s_all.Remove(go);
            foreach (Component c in go.m_components)
            {
                if (c is MonoBehaviour mb) StopCoroutines(mb);
                c.m_destroyed = true;
                Object.s_all.Remove(c);
            }
            foreach (Transform t in go.m_transform.m_children) MarkDestroyed(t.m_gameObject);
        }

        private static void CheckTriggers()
        {
            var cols = new List<(CircleCollider2D col, Vector3 centre, float radius)>();
            foreach (GameObject go in s_objects)
            {
                if (!go.Live) continue;
                foreach (Component c in go.m_components)
                {
                    // Any two enabled CircleCollider2D components on different live objects form a
                    // pair here, with no check for isTrigger or a Rigidbody2D as Unity requires.
                    // Only OnTriggerEnter2D is sent, never OnTriggerStay2D or OnTriggerExit2D.
                    if (!(c is CircleCollider2D cc) || !cc.m_enabled || cc.m_destroyed) continue;
                    Vector3 s = go.m_transform.lossyScale;
                    cols.Add((cc, go.m_transform.position, cc.radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y))));
                }
            }
            var now = new HashSet<(int, int)>();
            var entered = new List<(CircleCollider2D, CircleCollider2D)>();
            for (int i = 0; i < cols.Count; i++)
                for (int j = i + 1; j < cols.Count; j++)
                {
                    var a = cols[i];
                    var b = cols[j];
                    if (a.col.m_gameObject == b.col.m_gameObject) continue;
                    float dx = a.centre.x - b.centre.x, dy = a.centre.y - b.centre.y, r = a.radius + b.radius;
                    if (dx * dx + dy * dy >= r * r) continue;
                    int ia = a.col.GetInstanceID(), ib = b.col.GetInstanceID();
                    var key = (Math.Min(ia, ib), Math.Max(ia, ib));
                    now.Add(key);
                    if (!s_overlaps.Contains(key)) entered.Add((a.col, b.col));
                }
            s_overlaps = now;
            foreach ((CircleCollider2D a, CircleCollider2D b) in entered)
            {
                SendTrigger(a, b);
                SendTrigger(b, a);
            }
        }

        private static void SendTrigger(Collider2D self, Collider2D other)
        {
            foreach (Component c in self.m_gameObject.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) Send(mb, "OnTriggerEnter2D", other);
        }
    }
}
