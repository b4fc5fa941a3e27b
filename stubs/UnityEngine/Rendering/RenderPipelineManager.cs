// Stand-in for the Unity engine: UnityEngine.Rendering.RenderPipelineManager and ScriptableRenderContext.
// The stand-in renders as the built-in pipeline does (see Camera), so no scriptable pipeline is active and
// these events are not raised, as in Unity without a render pipeline asset.
using System;

namespace UnityEngine.Rendering
{
    public struct ScriptableRenderContext
    {
    }

    public static class RenderPipelineManager
    {
        public static event Action<ScriptableRenderContext, Camera[]> beginFrameRendering;
    }
}
