/*
 * Hooks into the scriptable render pipeline at runtime so each active NatureRenderer renders for
 * every camera at the start of each frame.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Rendering;

namespace VisualDesignCafe.Rendering.Nature
{
    public static class NatureRendererSrp
    {
        [RuntimeInitializeOnLoadMethod]
        static void Initialize()
        {
            // Removing before adding keeps a single subscription if initialisation runs more than
            // once.
            RenderPipelineManager.beginFrameRendering -= OnBeginFrameRendering;
            RenderPipelineManager.beginFrameRendering += OnBeginFrameRendering;
        }

        static void OnBeginFrameRendering(
            ScriptableRenderContext context, Camera[] cameras
        )
        {
            // An InvalidOperationException from the loops is swallowed, skipping the remaining
            // renderers and cameras for that frame only.
            try
            {
                foreach (NatureRenderer natureRenderer in NatureRenderer.Renderers)
                {
                    foreach (Camera camera in cameras)
                    {
                        if (natureRenderer.isActiveAndEnabled)
                        {
                            natureRenderer.Render(camera);
                        }
                    }
                }
            }
            catch (InvalidOperationException ignored) // handle ienumerable modified after failure?
            {
            }
        }
    }
}
