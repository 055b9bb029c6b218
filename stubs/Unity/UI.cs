// Stands in for Unity's UI, art and audio components (UnityEngine.UI, UnityEngine.Events, TextMeshPro, EventSystems); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Imitates Unity sprites, animation, audio, events and UI components as plain data holders.
    /// Animation is the only one that tracks time: Play and PlayQueued set a clip and an end time
    /// against Time.now, and isPlaying moves through the queue only when it is read.
    /// UnityEvent.Invoke runs stored persistent calls by reflection before runtime listeners.
    /// </summary>
    public class Sprite : Object
    {
        [SerializeField] internal Vector2 m_Size = new Vector2(100f, 100f);
    }

    public class SpriteRenderer : Component
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum WrapMode { Once = 1, Loop = 2 }

    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 0.5f;
        public float length => m_Length;
    }

    public class Animation : Behaviour
    {
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        [SerializeField] private WrapMode m_WrapMode;
        private AnimationClip playing;
        private double end;
        private readonly Queue<AnimationClip> queued = new Queue<AnimationClip>();

        public WrapMode wrapMode { get => m_WrapMode; set => m_WrapMode = value; }
        // Unity answers null for a clip not added; here an unknown name gets a clip of the default length.
        public AnimationClip GetClip(string name) => clips.FirstOrDefault(c => c.name == name) ?? Added(name);
        private AnimationClip Added(string name) { var clip = new AnimationClip { name = name }; clips.Add(clip); return clip; }
        public bool isPlaying => Current != null;
        public void Play(string name)
        {
            queued.Clear();
            playing = GetClip(name);
            end = Time.now + playing.length;
        }
        public void PlayQueued(string name)
        {
            if (isPlaying) queued.Enqueue(GetClip(name));
            else Play(name);
        }
        public void Stop() { playing = null; queued.Clear(); }

        private AnimationClip Current
        {
            get
            {
                while (playing != null && m_WrapMode != WrapMode.Loop && Time.now >= end)
                {
                    playing = queued.Count > 0 ? queued.Dequeue() : null;
                    if (playing != null) end += playing.length;
                }
                return playing;
            }
        }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;
        /// <summary>
        /// SetTrigger and Play do nothing in this stub, unlike Unity, where they drive the
        /// Animator's state machine.
        /// </summary>
        public void SetTrigger(string name) { }
        public void Play(string stateName) { }
    }

    public class AudioClip : Object { }

    public class AudioSource : Behaviour
    {
        public bool mute, loop;
        /// <summary>
        /// Play and PlayOneShot make no sound and change no state here; in Unity they start audio
        /// playback.
        /// </summary>
        public void Play() { }
        public void PlayOneShot(AudioClip clip) { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    [Serializable]
    public class PersistentCall
    {
        public Object target;
        public string methodName;
    }

    [Serializable]
    public class UnityEvent
    {
        [SerializeField] private List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        private readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        // Host side (as the inspector's OnClick list): a call on a component, kept through Instantiate and pointed at the clone.
        public void AddPersistentListener(UnityAction call) => m_PersistentCalls.Add(new PersistentCall { target = (Object)call.Target, methodName = call.Method.Name });
        public void Invoke()
        {
            foreach (PersistentCall call in m_PersistentCalls.ToArray())
                if (call.target != null)
                    call.target.GetType().GetMethod(call.methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null).Invoke(call.target, null);
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class MaskableGraphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : MaskableGraphic
    {
        [SerializeField] private string m_Text = "";
        public string text { get => m_Text; set => m_Text = value; }
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        private float m_FillAmount = 1f;
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
        public void SetNativeSize()
        {
            if (sprite != null) ((RectTransform)transform).sizeDelta = sprite.m_Size;
        }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        [SerializeField] private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();
        public ButtonClickedEvent onClick => m_OnClick;
    }

    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : Behaviour
    {
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : Behaviour { }
}

namespace TMPro
{
    public class TextMeshPro : UnityEngine.Behaviour
    {
        [UnityEngine.SerializeField] private string m_text = "";
        public string text { get => m_text; set => m_text = value; }
    }
}
