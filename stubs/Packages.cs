// Stand-in for Unity's render pipeline volumes (UnityEngine.Rendering, UnityEngine.Rendering.Universal)
// and Cinemachine's impulse source (Cinemachine). They render and shake nothing and keep their state.
// Not Unity's code.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace UnityEngine.Rendering
{
    public class VolumeComponent { }

    public class ClampedFloatParameter
    {
        private readonly float min, max;
        private float current;

        public ClampedFloatParameter(float value, float min, float max)
        {
            this.min = min;
            this.max = max;
            this.value = value;
        }

        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp(value, min, max); }
        }
    }

    public class VolumeProfile
    {
        private readonly List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>The scene adds an override, as the profile asset holds it.</summary>
        public T Add<T>() where T : VolumeComponent, new()
        {
            T component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public class Volume : Behaviour
    {
        public VolumeProfile profile = new VolumeProfile();
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}

namespace Cinemachine
{
    public class CinemachineImpulseSource : MonoBehaviour
    {
        public int impulseCount { get; private set; }

        public void GenerateImpulse() => impulseCount++;
    }
}
