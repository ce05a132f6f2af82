// Stand-in for the Unity engine: objects, game objects, components, transforms, instantiation and attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal static int s_nextId;
        internal static readonly HashSet<Object> s_all = new HashSet<Object>(ReferenceEqualityComparer.Instance);
        internal bool m_destroyed;
        internal string m_name = "";
        private readonly int m_id;

        public Object()
        {
            m_id = ++s_nextId;
            s_all.Add(this);
        }

        public virtual string name { get => m_name; set => m_name = value; }
        public int GetInstanceID() => m_id;
        public override string ToString() => name + " (" + GetType().FullName + ")";
        public override int GetHashCode() => m_id;
        public override bool Equals(object o) => o is Object x ? this == x : o == null && m_destroyed;

        private static bool Dead(Object o) => ReferenceEquals(o, null) || o.m_destroyed;
        public static bool operator ==(Object a, Object b) { bool da = Dead(a), db = Dead(b); return da || db ? da && db : ReferenceEquals(a, b); }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => !Dead(o);

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays);

        public static void Destroy(Object obj) { if (obj != null) PlayerLoop.s_destroyQueue.Add(obj); }

        public static T[] FindObjectsOfType<T>() where T : Object => Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o);

        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (GameObject go in PlayerLoop.s_objects)
            {
                if (!go.Live) continue;
                if (type.IsInstanceOfType(go)) found.Add(go);
                foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) found.Add(c);
            }
            return found.ToArray();
        }

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            // Only game objects and components can be cloned here, and anything else throws
            // ArgumentException; Unity's Instantiate also clones other objects, such as
            // ScriptableObjects.
            if (src == null) throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
            GameObject copy = CopyTree(src, map, null);
            copy.m_name = src.m_name + "(Clone)";
            foreach (KeyValuePair<Object, Object> kv in map)
                if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
            Transform t = copy.transform;
            t.m_localPosition = src.transform.position;
            if (parent != null)
            {
                Vector3 scale = src.transform.lossyScale;
                t.Attach(parent);
                if (worldPositionStays) t.KeepWorld(src.transform.position, scale);
                else t.m_localPosition = src.transform.m_localPosition;
            }
            if (copy.Live) PlayerLoop.Activate(copy);
            return original is GameObject ? copy : map[original];
        }

        private static GameObject CopyTree(GameObject src, Dictionary<Object, Object> map, Transform parent)
        {
            var dst = new GameObject(src.m_name) { m_activeSelf = src.m_activeSelf };
            map[src] = dst;
            map[src.m_transform] = dst.m_transform;
            dst.m_transform.CopyFrom(src.m_transform);
            if (parent != null) dst.m_transform.Attach(parent);
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var n = (Component)Activator.CreateInstance(c.GetType(), true);
                dst.Attach(n);
                map[c] = n;
            }
            foreach (Transform child in src.m_transform.m_children) CopyTree(child.m_gameObject, map, dst.m_transform);
            return dst;
        }

        // Serialized fields of game types; every field of the stand-in's own built-in components.
        private static void CopyFields(Component src, Object dst, Dictionary<Object, Object> map)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool builtIn = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsInitOnly || !builtIn && (f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                        continue;
                    // Values are copied as they are, and only Object references, one-dimensional
                    // arrays and List<T> are remapped or rebuilt. Unity serializes plain
                    // [Serializable] class fields by value, but a clone here shares those nested
                    // instances with the original. It also shares fields of types Unity does not
                    // serialize, such as a public Dictionary.
                    f.SetValue(dst, Remap(f.GetValue(src), map));
                }
            }
            if (src is Behaviour b) ((Behaviour)dst).m_enabled = b.m_enabled;
        }

        private static object Remap(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object c) ? c : o;
            if (v is Array a && a.Rank == 1)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
                return n;
            }
            if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) n.Add(Remap(e, map));
                return n;
            }
            return v;
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal readonly RectTransform m_transform;
        internal bool m_activeSelf = true;
        // Stand-in extra: marks a prefab root; the whole tree then gets no messages and is not found.
        public bool isPrefabAsset;


        public GameObject(string name)
        {
            m_name = name;
            // Every game object gets a RectTransform here, whereas Unity gives ordinary game
            // objects a plain Transform, so a RectTransform cast of transform succeeds for any
            // object in this stub.
            m_transform = new RectTransform();
            Attach(m_transform);
            PlayerLoop.s_objects.Add(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;
        public bool activeSelf => m_activeSelf;
        public bool activeInHierarchy => m_activeSelf && (m_transform.m_parent == null || m_transform.m_parent.m_gameObject.activeInHierarchy);
        internal bool IsAsset => m_transform.root.m_gameObject.isPrefabAsset;
        internal bool Live => !m_destroyed && !IsAsset && activeInHierarchy;

        public void SetActive(bool value)
        {
            if (m_activeSelf == value || m_destroyed) return;
            bool was = Live;
            m_activeSelf = value;
            PlayerLoop.ActivationChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            if (c is MonoBehaviour mb) PlayerLoop.s_behaviours.Add(mb);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return m_transform;
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour mb && Live) mb.Wake();
            return c;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public T[] GetComponents<T>() => Collect<T>(this, true, false);
        public T GetComponentInChildren<T>(bool includeInactive = false) { T[] all = GetComponentsInChildren<T>(includeInactive); return all.Length > 0 ? all[0] : default; }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Collect<T>(this, includeInactive, true);

        private static T[] Collect<T>(GameObject go, bool includeInactive, bool deep)
        {
            var list = new List<T>();
            void Walk(GameObject g)
            {
                if (!includeInactive && !g.activeInHierarchy) return;
                foreach (Component c in g.m_components) if (!c.m_destroyed && c is T t) list.Add(t);
                if (deep) foreach (Transform ch in g.m_transform.m_children) Walk(ch.m_gameObject);
            }
            Walk(go);
            return list.ToArray();
        }

        // Active objects by name (or path "a/b"), scene roots first.
        public static GameObject Find(string name)
        {
            int slash = name.IndexOf('/');
            string head = slash < 0 ? name : name.Substring(0, slash);
            for (int pass = 0; pass < 2; pass++)
                foreach (GameObject go in PlayerLoop.s_objects)
                {
                    if (!go.Live || go.m_name != head || (pass == 0 && go.m_transform.m_parent != null)) continue;
                    GameObject hit = slash < 0 ? go : go.m_transform.Find(name.Substring(slash + 1))?.m_gameObject;
                    if (hit != null && hit.activeInHierarchy) return hit;
                }
            return null;
        }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject.m_transform;
        public override string name { get => m_gameObject.m_name; set => m_gameObject.m_name = value; }
        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get => m_enabled;
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) mb.EnabledChanged();
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_live;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine) => PlayerLoop.StartCoroutine(this, routine);
        public void StopAllCoroutines() => PlayerLoop.StopCoroutines(this);

        internal void Wake()
        {
            if (!m_awoken)
            {
                m_awoken = true;
                PlayerLoop.Send(this, "Awake");
            }
            if (m_enabled && !m_live && !m_destroyed && m_gameObject.Live) GoLive();
        }

        internal void GoLive()
        {
            m_live = true;
            if (!m_started) PlayerLoop.s_pendingStarts.Add(this);
            PlayerLoop.Send(this, "OnEnable");
        }

        internal void GoDead()
        {
            m_live = false;
            PlayerLoop.Send(this, "OnDisable");
        }

        internal void EnabledChanged()
        {
            if (m_enabled && m_awoken && !m_live && m_gameObject.Live) GoLive();
            else if (!m_enabled && m_live) GoDead();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            PlayerLoop.Send(so, "Awake");
            PlayerLoop.Send(so, "OnEnable");
            return so;
        }
    }

    public class Transform : Component
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        internal Vector3 m_localPosition;
        internal Vector3 m_localScale = Vector3.one;
        internal Quaternion m_localRotation = Quaternion.identity;

        internal Transform() { }

        public Vector3 localPosition { get => m_localPosition; set => m_localPosition = value; }
        public Vector3 localScale { get => m_localScale; set => m_localScale = value; }
        public Vector3 lossyScale => m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale);
        public Transform parent => m_parent;
        public Transform root => m_parent == null ? this : m_parent.root;

        public Vector3 position
        {
            // Rotation is stored but never applied here, so world position and lossyScale combine
            // only the parents' positions and scales. In Unity, parent rotations also turn the
            // local offset and affect lossyScale.
            get => m_parent == null ? m_localPosition : m_parent.position + Vector3.Scale(m_parent.lossyScale, m_localPosition);
            set
            {
                if (m_parent == null) { m_localPosition = value; return; }
                Vector3 s = m_parent.lossyScale, d = value - m_parent.position;
                m_localPosition = new Vector3(Div(d.x, s.x), Div(d.y, s.y), Div(d.z, s.z));
            }
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public void Rotate(Vector3 axis, float angle) => m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);

        public Transform GetChild(int index) => m_children[index];
        public void SetAsLastSibling()
        {
            m_parent?.m_children.Remove(this);
            m_parent?.m_children.Add(this);
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.m_children.Find(c => c.m_gameObject.m_name == part);
                if (t == null) return null;
            }
            return t;
        }


        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == null) p = null;
            if (ReferenceEquals(p, m_parent)) return;
            bool was = m_gameObject.Live;
            Vector3 pos = position, scale = lossyScale;
            Detach();
            if (p != null) Attach(p);
            if (worldPositionStays) KeepWorld(pos, scale);
            PlayerLoop.ActivationChanged(m_gameObject, was);
        }

        internal void Attach(Transform p)
        {
            m_parent = p;
            p.m_children.Add(this);
        }

        internal void Detach()
        {
            m_parent?.m_children.Remove(this);
            m_parent = null;
        }

        internal void KeepWorld(Vector3 pos, Vector3 scale)
        {
            Vector3 ps = m_parent == null ? Vector3.one : m_parent.lossyScale;
            m_localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            position = pos;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// In Unity, anchoredPosition is measured from the anchor reference point; here it is
        /// simply the x and y of localPosition, because this stub has no anchors.
        /// </summary>
        public Vector2 anchoredPosition { get => localPosition; set => localPosition = new Vector3(value.x, value.y, localPosition.z); }
        public Rect rect => new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y);

        internal void CopyFrom(RectTransform s)
        {
            m_localPosition = s.m_localPosition;
            m_localScale = s.m_localScale;
            m_localRotation = s.m_localRotation;
            sizeDelta = s.sizeDelta;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { }
}
