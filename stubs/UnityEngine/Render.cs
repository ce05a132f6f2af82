// Stand-in for the Unity engine: sprites, textures, renderers, colliders, audio, animators, curves and particles (values only, nothing drawn or played).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        // Reads the size from a PNG header; pixels are not kept.
        public bool LoadImage(byte[] data)
        {
            // Only a PNG signature is accepted here, so other data such as JPG returns false,
            // whereas Unity also decodes JPG.
            if (data == null || data.Length < 24 || data[0] != 0x89 || data[1] != (byte)'P' || data[2] != (byte)'N' || data[3] != (byte)'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public class Sprite : Object
    {
        private Rect m_rect;
        private float m_pixelsPerUnit;
        public Texture2D texture { get; private set; }
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(m_rect.width / m_pixelsPerUnit, m_rect.height / m_pixelsPerUnit, 0f));

        /// <summary>
        /// The pivot is dropped, so bounds is always centred on zero, whereas Unity offsets the
        /// centre by the pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            return new Sprite { texture = texture, m_rect = rect, m_pixelsPerUnit = pixelsPerUnit, m_name = texture != null ? texture.name : "" };
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Collider2D : Behaviour
    {
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
    }

    public class AudioClip : Object
    {
        public float length { get; private set; }

        // Stand-in extra: a silent clip of the given length.
        public static AudioClip Create(string name, float length) => new AudioClip { m_name = name, length = length };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1f;
        public Audio.AudioMixerGroup outputAudioMixerGroup;

        /// <summary>
        /// Both do nothing here; Unity plays the clip.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public struct AnimatorStateInfo
    {
        internal string m_name;
        public bool IsName(string name) => m_name == name;
    }

    public class Animator : Behaviour
    {
        private string m_state;

        /// <summary>
        /// The state is set at once and the layer is ignored, whereas Unity reports a state set by
        /// Play only after the Animator next updates.
        /// </summary>
        public void Play(string stateName) => m_state = stateName;
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer) => new AnimatorStateInfo { m_name = m_state };
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent = 0f, float outTangent = 0f)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public static AnimationCurve Linear(float t0, float v0, float t1, float v1)
        {
            float slope = t1 != t0 ? (v1 - v0) / (t1 - t0) : 0f;
            return new AnimationCurve(new Keyframe(t0, v0, slope, slope), new Keyframe(t1, v1, slope, slope));
        }


        // Hermite segments between keys, clamped at both ends.
        public float Evaluate(float t)
        {
            if (keys == null || keys.Length == 0) return 0f;
            if (t <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                Keyframe a = keys[i - 1], b = keys[i];
                if (t > b.time) continue;
                float dt = b.time - a.time, s = dt > 0f ? (t - a.time) / dt : 1f, s2 = s * s, s3 = s2 * s;
                return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * dt * a.outTangent + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * dt * b.inTangent;
            }
            return keys[keys.Length - 1].value;
        }
    }

    [Serializable]
    public class Gradient
    {
    }

    public class ParticleSystem : Component
    {
        private float m_shapeRadius = 1f;

        public ShapeModule shape => new ShapeModule(this);

        public struct ShapeModule
        {
            private readonly ParticleSystem m_system;
            internal ShapeModule(ParticleSystem system) { m_system = system; }
            public float radius { get => m_system.m_shapeRadius; set => m_system.m_shapeRadius = value; }
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixerGroup : Object
    {
    }

    public class AudioMixer : Object
    {
        private readonly Dictionary<string, AudioMixerGroup> m_groups = new Dictionary<string, AudioMixerGroup>();
        private readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();

        /// <summary>
        /// Every sub path yields one group, made on first use, whereas Unity returns only existing
        /// groups that match.
        /// </summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            if (!m_groups.TryGetValue(subPath, out AudioMixerGroup g) || g == null)
                m_groups[subPath] = g = new AudioMixerGroup { name = subPath };
            return new[] { g };
        }

        /// <summary>
        /// Any name is accepted here, whereas Unity returns false for a parameter the mixer does
        /// not expose.
        /// </summary>
        public bool SetFloat(string name, float value) { m_floats[name] = value; return true; }
        public bool GetFloat(string name, out float value) => m_floats.TryGetValue(name, out value);
    }
}
