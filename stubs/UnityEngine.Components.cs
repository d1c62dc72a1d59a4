// Stand-in for the Unity engine's assets and built-in components: Sprite, SpriteAtlas
// (UnityEngine.U2D; named blank sprites), Material, TextAsset, AudioClip, AudioSource (records
// what plays), Animator (parameters plus clips the host declares), Camera, Canvas, CanvasGroup,
// Renderer, MeshRenderer, SpriteRenderer, and UnityEngine.Audio's AudioMixerGroup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>A blank sprite known by its name.</summary>
    public class Sprite : Object
    {
        /// <summary>Host: a blank placeholder sprite.</summary>
        public Sprite(string name) { this.name = name; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        readonly Dictionary<string, Vector2> textureScales = new Dictionary<string, Vector2>();

        /// <summary>Host: a blank material.</summary>
        public Material(string name) { this.name = name; }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            textureScales = new Dictionary<string, Vector2>(source.textureScales);
        }

        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var v) ? v : 0f;
        public void SetTextureScale(string property, Vector2 scale) => textureScales[property] = scale;
    }

    public class TextAsset : Object
    {
        readonly string m_Text;

        public TextAsset(string text) { m_Text = text; }

        public string text => m_Text;
    }

    public class AudioClip : Object
    {
        /// <summary>Host: a silent clip of that name and length in seconds.</summary>
        public AudioClip(string name, float length = 1f)
        {
            this.name = name;
            this.length = length;
        }

        public float length { get; }
    }

    public class AudioSource : Behaviour
    {
        /// <summary>Host: every clip started on any source, as "source: clip" lines, oldest first.</summary>
        public static readonly List<string> HostLog = new List<string>();

        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] bool m_Loop;

        public AudioClip clip
        {
            get => m_Clip;
            set => m_Clip = value;
        }

        public float volume
        {
            get => m_Volume;
            set => m_Volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => m_Loop;
            set => m_Loop = value;
        }

        public void Play()
        {
            if (m_Clip == null || !isActiveAndEnabled) return;
            HostLog.Add(name + ": " + m_Clip.name + (m_Loop ? " (loop)" : ""));
        }

        public void Stop() { }

        public void PlayOneShot(AudioClip oneShot)
        {
            if (oneShot == null || !isActiveAndEnabled) return;
            HostLog.Add(name + ": " + oneShot.name + " (one shot)");
        }
    }

    /// <summary>
    /// Parameters as set; clips are declared by the host (HostDeclareClip) and each ends in a
    /// message to the GameObject, as an animation event does.
    /// </summary>
    public class Animator : Behaviour
    {
        [Serializable]
        public class HostClip
        {
            public string trigger;
            public float length;
            public string message;
        }

        [SerializeField] List<HostClip> m_Clips = new List<HostClip>();
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();

        /// <summary>
        /// Host: when trigger is set (or, for a null trigger, whenever this animator is enabled in an
        /// active object), message is sent to the GameObject after length seconds of scaled time.
        /// </summary>
        public void HostDeclareClip(string trigger, float length, string message)
        {
            m_Clips.RemoveAll(c => c.trigger == trigger);
            m_Clips.Add(new HostClip { trigger = trigger, length = length, message = message });
        }

        void OnEnable() => PlayClip(null);

        void OnDisable() => EngineHost.animatorTimers.RemoveAll(t => t.animator == this);

        void PlayClip(string trigger)
        {
            var clip = m_Clips.FirstOrDefault(c => c.trigger == trigger);
            if (clip == null) return;
            EngineHost.animatorTimers.RemoveAll(t => t.animator == this);
            EngineHost.animatorTimers.Add((this, clip.message, EngineHost.timeD + clip.length));
        }

        public void SetTrigger(string name)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Animator is not playing an AnimatorController (" + this.name + ")");
                return;
            }
            PlayClip(name);
        }

        public void SetBool(string name, bool value) => parameters[name] = value;
        public void SetFloat(string name, float value) => parameters[name] = value;
    }

    public class Camera : Behaviour
    {
    }

    public class Canvas : Behaviour
    {
        [field: SerializeField] public Camera worldCamera { get; set; }
    }

    public class CanvasGroup : Behaviour
    {
        [SerializeField] float m_Alpha = 1f;

        public float alpha
        {
            get => m_Alpha;
            set => m_Alpha = Mathf.Clamp01(value);
        }

        [field: SerializeField] public bool interactable { get; set; } = true;

        [field: SerializeField] public bool blocksRaycasts { get; set; } = true;
    }

    public class Renderer : Component
    {
        [field: SerializeField] public bool enabled { get; set; } = true;

        [field: SerializeField] public Material sharedMaterial { get; set; }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        [field: SerializeField] public Sprite sprite { get; set; }

        [field: SerializeField] public Color color { get; set; } = Color.white;
    }
}

namespace UnityEngine.U2D
{
    /// <summary>A named set of blank sprites; the host says which names it holds.</summary>
    public class SpriteAtlas : Object
    {
        [SerializeField] List<Sprite> m_Sprites = new List<Sprite>();

        /// <summary>Host: an atlas holding a blank sprite for each name.</summary>
        public SpriteAtlas(string name, params string[] spriteNames)
        {
            this.name = name;
            foreach (var n in spriteNames) m_Sprites.Add(new Sprite(n));
        }

        /// <summary>The sprite of that name, or null when the atlas lacks it.</summary>
        public Sprite GetSprite(string name) => m_Sprites.FirstOrDefault(s => s.name == name);
    }
}

namespace UnityEngine.Audio
{
    // Holds the namespace that NameEntryScreen's `using UnityEngine.Audio;` names.
    public class AudioMixerGroup : Object
    {
    }
}
