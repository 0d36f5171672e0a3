/*
 * A plain stand-in for the Unity engine's components and packages, not the engine: animator,
 * audio, renderers, UI, scenes, events, Cinemachine and TextMeshPro hold plain values.
 */
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The Animator here only stores bools by hash, plays no clips and fires no events, and keeps a
    /// bool of any name; Unity warns and ignores a parameter its controller lacks.
    /// </summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();

        public static int StringToHash(string name) => name.GetHashCode();

        public void SetBool(int id, bool value) => _bools[id] = value;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);

        public bool GetBool(int id) => _bools.TryGetValue(id, out var value) && value;

        public bool GetBool(string name) => GetBool(StringToHash(name));
    }

    public class StateMachineBehaviour : Object
    {
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1f;

        public bool isPlaying { get; private set; }

        /// <summary>
        /// isPlaying stays true until Stop, while Unity clears it when a non-looping clip ends.
        /// </summary>
        public void Play() => isPlaying = true;

        public void Stop() => isPlaying = false;
    }

    public class SpriteRenderer : Behaviour
    {
        public Color color = Color.white;
    }

    public class Canvas : Behaviour
    {
    }

    public class Camera : Behaviour
    {
    }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public float fillAmount = 1f;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        public float[] weights;

        public void TransitionToSnapshots(AudioMixerSnapshot[] snapshots, float[] weights, float timeToReach)
        {
            this.weights = weights;
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixer audioMixer;
    }

    public class AudioMixerSnapshot : Object
    {
        public float timeToReach = -1f;

        public void TransitionTo(float timeToReach) => this.timeToReach = timeToReach;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>The scene last asked for; the host builds what it holds.</summary>
        public static string loadedScene { get; private set; }

        public static void LoadScene(string sceneName)
        {
            Host.Unload();
            loadedScene = sceneName;
        }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    [System.Serializable]
    public class UnityEvent
    {
        private UnityAction _calls;

        public void AddListener(UnityAction call) => _calls += call;

        public void RemoveListener(UnityAction call) => _calls -= call;

        public void Invoke() => _calls?.Invoke();
    }

    [System.Serializable]
    public class UnityEvent<T0>
    {
        private UnityAction<T0> _calls;

        public void AddListener(UnityAction<T0> call) => _calls += call;

        public void RemoveListener(UnityAction<T0> call) => _calls -= call;

        public void Invoke(T0 arg0) => _calls?.Invoke(arg0);
    }

    /// <summary>
    /// These have no AddListener or Invoke here, unlike Unity's UnityEvent.
    /// </summary>
    [System.Serializable]
    public class UnityEvent<T0, T1>
    {
    }

    [System.Serializable]
    public class UnityEvent<T0, T1, T2>
    {
    }

    [System.Serializable]
    public class UnityEvent<T0, T1, T2, T3>
    {
    }
}

namespace Cinemachine
{
    public class CinemachineVirtualCamera : UnityEngine.Behaviour
    {
        public UnityEngine.Transform Follow;
    }
}

namespace TMPro
{
    public class TextMeshProUGUI
    {
    }
}
