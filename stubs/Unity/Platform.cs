// Stands in for Unity's platform side: Input, KeyCode, Application, Debug, Camera.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { Escape = 27 }

    public static class Input
    {
        private static bool held;
        private static int downFrame = -1, upFrame = -1;
        private static readonly Dictionary<KeyCode, int> keyFrames = new Dictionary<KeyCode, int>();
        public static Vector3 mousePosition { get; private set; }
        /// <summary>
        /// Only button 0 is tracked, while Unity also reports buttons 1 and 2.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && held;
        public static bool GetMouseButtonDown(int button) => button == 0 && downFrame == Time.frameCount;
        public static bool GetMouseButtonUp(int button) => button == 0 && upFrame == Time.frameCount;
        public static bool GetKeyDown(KeyCode key) => keyFrames.TryGetValue(key, out int frame) && frame == Time.frameCount;

        // Host side (not Unity API): the state seen by the next frame.
        public static void SetMouse(bool down, Vector3 position)
        {
            mousePosition = position;
            if (down && !held) downFrame = Time.frameCount + 1;
            if (!down && held) upFrame = Time.frameCount + 1;
            held = down;
        }
        public static void PressKey(KeyCode key) => keyFrames[key] = Time.frameCount + 1;
        internal static void Clear()
        {
            held = false;
            downFrame = upFrame = -1;
            keyFrames.Clear();
            mousePosition = Vector3.zero;
        }
    }

    public static class Application
    {
        internal static readonly List<string> openedUrls = new List<string>();
        public static void Quit() => Host.QuitRequested = true;
        public static void OpenURL(string url) => openedUrls.Add(url);
        public static IReadOnlyList<string> OpenedUrls => openedUrls;
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Log(message?.ToString() ?? "Null");
        public static void LogError(object message) => Host.Log(message?.ToString() ?? "Null");
        public static void LogException(Exception exception) => Host.Log(exception.ToString());
    }

    public class Camera : Behaviour
    {
        [SerializeField] private bool m_Orthographic = true;
        [SerializeField] private float m_OrthographicSize = 5f;
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        private const float width = 1080f, height = 1920f;
        /// <summary>
        /// The aspect is fixed to a 1080 by 1920 portrait screen, where Unity derives it from the
        /// actual screen or viewport.
        /// </summary>
        public float aspect => width / height;

        /// <summary>
        /// This returns the first active camera found, with no check of the MainCamera tag that
        /// Unity requires.
        /// </summary>
        public static Camera main => (Camera)FindObjectOfType(typeof(Camera));

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float unit = m_OrthographicSize * 2f / height;
            Vector3 centre = transform.position;
            return new Vector3(centre.x + (position.x - width / 2f) * unit, centre.y + (position.y - height / 2f) * unit, position.z);
        }
    }
}
