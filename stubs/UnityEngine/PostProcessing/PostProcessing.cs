// Stand-in for the Unity Post Processing Stack (UnityEngine.Rendering.PostProcessing): a volume's profile holds
// effect settings whose parameters store their values. Nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        PostProcessProfile volumeProfile;

        public PostProcessProfile profile
        {
            get => volumeProfile ??= ScriptableObject.CreateInstance<PostProcessProfile>();
            set => volumeProfile = value;
        }
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = settings.OfType<T>().FirstOrDefault();
            return outSetting != null;
        }

        /// Adds an effect with its default values, as a scene's profile would hold it.
        public T AddSettings<T>() where T : PostProcessEffectSettings
        {
            var effect = ScriptableObject.CreateInstance<T>();
            settings.Add(effect);
            return effect;
        }
    }

    public abstract class PostProcessEffectSettings : ScriptableObject { }

    public class ParameterOverride<T>
    {
        public T value;
    }

    public sealed class FloatParameter : ParameterOverride<float> { }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public FloatParameter hueShift = new FloatParameter { value = 0f };
    }

    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }
}
