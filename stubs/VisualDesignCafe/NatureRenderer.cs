// Stand-in for Nature Renderer (VisualDesignCafe.Rendering.Nature): the renderer components register themselves
// while enabled; Render(Camera) draws nothing.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace VisualDesignCafe.Rendering.Nature
{
    public class NatureRenderer : MonoBehaviour
    {
        static readonly List<NatureRenderer> renderers = new List<NatureRenderer>();

        /// The enabled renderers.
        public static IEnumerable<NatureRenderer> Renderers => renderers;

        void OnEnable()
        {
            if (!renderers.Any(r => ReferenceEquals(r, this))) renderers.Add(this);
        }

        void OnDisable() => renderers.RemoveAll(r => ReferenceEquals(r, this));

        public void Render(Camera camera) { }
    }
}
