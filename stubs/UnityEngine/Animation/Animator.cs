// Stand-in for the Unity engine: Animator. There is no state machine: Play makes a state current on its layer,
// playing the clip named like the state (the runtimeAnimatorController's clip of that name, else a 1 s clip); its
// normalized time runs over the clip length times speed on the engine's scaled time since Play. Parameters and
// triggers are stored.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        const string baseLayer = "Base Layer";

        sealed class LayerState
        {
            internal string state;
            internal AnimationClip clip;
            internal float anchorTime;        // Time.time when anchorNormalized held
            internal float anchorNormalized;
        }

        Dictionary<int, LayerState> layers;
        Dictionary<string, AnimationClip> madeClips;
        Dictionary<string, float> floats;
        Dictionary<string, bool> bools;
        float playbackSpeed = 1f;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public float speed
        {
            get => playbackSpeed;
            set
            {
                // Fold the time played so far at the old speed into the anchors, so the new speed counts from now.
                foreach (LayerState s in Layers().Values) Anchor(s, Normalized(s));
                playbackSpeed = value;
            }
        }

        Dictionary<int, LayerState> Layers() => layers ??= new Dictionary<int, LayerState>();

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        /// Makes the state current on the layer (-1: the base layer). Without a normalized time a state that is
        /// already current plays on; otherwise the state starts at the given normalized time.
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            if (!Layers().TryGetValue(layer, out LayerState s)) layers[layer] = s = new LayerState();
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (s.state == stateName) return;
                normalizedTime = 0f;
            }
            s.state = stateName;
            s.clip = ClipFor(stateName);
            Anchor(s, normalizedTime);
        }

        public void SetTrigger(string name) => Bools()[name] = true;
        public void SetBool(string name, bool value) => Bools()[name] = value;
        public void SetFloat(string name, float value) => (floats ??= new Dictionary<string, float>())[name] = value;
        Dictionary<string, bool> Bools() => bools ??= new Dictionary<string, bool>();

        /// The base layer is "Base Layer" (index 0); a controller here has no other layers.
        public int GetLayerIndex(string layerName) => layerName == baseLayer ? 0 : -1;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            LayerState s = Current(layerIndex);
            if (s == null) return new AnimatorStateInfo(0, 0, 0f, 1f);
            return new AnimatorStateInfo(StringToHash(s.state), StringToHash(baseLayer + "." + s.state), Normalized(s), s.clip.length);
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            LayerState s = Current(layerIndex);
            return s == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo(s.clip) };
        }

        /// The layer's current state; before any Play on the base layer that is the controller's first clip (its
        /// default state), playing since it was first asked for.
        LayerState Current(int layerIndex)
        {
            if (Layers().TryGetValue(layerIndex, out LayerState s)) return s;
            AnimationClip first = runtimeAnimatorController?.animationClips?.FirstOrDefault();
            if (layerIndex != 0 || first == null) return null;
            Play(first.name, 0, 0f);
            return layers[0];
        }

        AnimationClip ClipFor(string stateName)
        {
            AnimationClip clip = runtimeAnimatorController?.animationClips?.FirstOrDefault(c => c != null && c.name == stateName);
            if (clip != null) return clip;
            madeClips ??= new Dictionary<string, AnimationClip>();
            if (!madeClips.TryGetValue(stateName, out clip)) madeClips[stateName] = clip = new AnimationClip { name = stateName };
            return clip;
        }

        static void Anchor(LayerState s, float normalizedTime)
        {
            s.anchorTime = Time.time;
            s.anchorNormalized = normalizedTime;
        }

        float Normalized(LayerState s)
        {
            float length = s.clip.length > 0f ? s.clip.length : 1f;
            return s.anchorNormalized + (Time.time - s.anchorTime) * playbackSpeed / length;
        }

        /// Unity's name hash: the CRC-32 of the name.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly int nameHash, pathHash;
        readonly float time, stateLength;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float normalizedTime, float length)
        {
            nameHash = shortNameHash;
            pathHash = fullPathHash;
            time = normalizedTime;
            stateLength = length;
        }

        public int shortNameHash => nameHash;
        /// Whole part: the times the clip has played through; fraction: the progress in the current pass.
        public float normalizedTime => time;
        /// The clip length in seconds.
        public float length => stateLength;

        /// True for the state's name or its "Layer.State" path.
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == pathHash || hash == nameHash;
        }
    }

    public struct AnimatorClipInfo
    {
        internal AnimatorClipInfo(AnimationClip clip) => this.clip = clip;

        public AnimationClip clip { get; }
    }

    /// A clip: its name and length in seconds (1 s unless the scene sets one).
    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
    }

    /// The controller a scene gives an Animator; here it only lists the clips with their lengths.
    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }
}
