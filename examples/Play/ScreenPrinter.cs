// Prints what is on screen whenever it changes, one line each, rounded: the images (sprite and alpha) and texts of
// the active UI, the live camera and each blend finishing, the characters in view, the sun, fog and what the time
// of day shows, and in the Visuals scene what each visual component drives (at most once a second each).
using System;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using Overworld;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static System.FormattableString;

/// <summary>
/// Remembers the last line printed under each key, so Print can be called again and again and the
/// console only gets lines whose text changed.
/// </summary>
public sealed class ScreenPrinter
{
    /// <summary>
    /// Last text printed under each key and the unscaled time it was printed; Line checks both to
    /// skip repeats and to hold back lines that change too often.
    /// </summary>
    readonly Dictionary<string, (string text, float time)> last = new Dictionary<string, (string, float)>();
    bool loaded;   // a scene loaded in this frame: its objects start in the next

    public ScreenPrinter()
    {
        // A finished blend is written straight to the console rather than through Line, so every
        // blend gives a line even when its text matches the last one.
        GetCinemachineBlendState.onCameraBlendFinished += () => Console.WriteLine(Invariant($"[{Time.unscaledTime:0.00}] camera blend finished"));
        // Sets the flag that makes the next Print skip itself.
        SceneManager.sceneLoaded += (scene, mode) => loaded = true;
    }

    public static string Describe()
    {
        // Only enabled graphics are listed; any graphic that is not an Image or TMP_Text gives
        // null and is dropped.
        var parts = UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => g.enabled).Select(Describe).Where(s => s != null);
        return string.Join(" | ", parts);
    }

    static string Describe(Graphic g)
    {
        switch (g)
        {
            // This string is not wrapped in Invariant, so the decimal mark of the alpha follows
            // the current culture.
            case Image image: return $"{g.name}: {(image.sprite ? image.sprite.name : "none")} alpha {image.color.a:0.0}";
            // GetParsedText gives the text with its rich-text tags removed.
            case TMP_Text text: return $"{g.name}: \"{text.GetParsedText()}\"";
            default: return null;
        }
    }

    /// What an object shows: where it is, and what its light, material, camera, effects, mesh and animation show.
    static string Describe(GameObject go)
    {
        // Values are local, relative to the parent.
        Transform t = go.transform;
        var parts = new List<string> { $"position {V(t.localPosition)} rotation {Angles(t.localEulerAngles)} scale {V(t.localScale)}" };
        // Each component adds at most one part; unmatched components, and renderers without a
        // shared material, give null, which is dropped when the parts are joined.
        foreach (Component c in go.GetComponents<Component>())
            parts.Add(c switch
            {
                Light l => Invariant($"colour {V(l.color)} intensity {l.intensity:0.00}"),
                Renderer r when r.sharedMaterial != null => $"material {Describe(r.sharedMaterial)}",
                Camera cam => Invariant($"field of view {cam.fieldOfView:0.0} culling {cam.cullingMatrix.m00:G2}"),
                VHS_Effect vhs => Invariant($"vertical offset {vhs._verticalOffset:0.000}"),
                PostProcessVolume v => string.Join(" ", v.profile.settings.SelectMany(s => s.GetType().GetFields().Where(f => f.FieldType == typeof(FloatParameter))
                    .Select(f => Invariant($"{s.GetType().Name} {f.Name} {((FloatParameter)f.GetValue(s)).value:0.0}")))),
                Mask mask => mask.enabled ? "mask on" : "mask off",
                CanvasScaler scaler => Invariant($"match {scaler.matchWidthOrHeight:0}"),
                MeshFilter filter => $"mesh {filter.sharedMesh?.vertices.Length} vertices",
                ParticleSystem p => $"particles {(p.isPlaying ? "playing" : "stopped")}",
                Animator a => $"animation {string.Join(", ", a.GetCurrentAnimatorClipInfo(0).Select(i => i.clip.name))}",
                _ => null,
            });
        return string.Join(", ", parts.Where(p => p != null));
    }

    /// <summary>
    /// Floats and vectors print their values; textures print only width x height, which is just "x"
    /// when no texture is set.
    /// </summary>
    static string Describe(Material m) => string.Join(" ", new[] { MaterialPropertyType.Float, MaterialPropertyType.Vector, MaterialPropertyType.Texture }
        .SelectMany(type => m.GetPropertyNames(type).Select(n => type == MaterialPropertyType.Float ? Invariant($"{n} {m.GetFloat(n):0.00}")
            : type == MaterialPropertyType.Vector ? $"{n} {V(m.GetVector(n))}" : $"{n} {m.GetTexture(n)?.width}x{m.GetTexture(n)?.height}")));

    /// <summary>
    /// A zero w is taken as "no fourth part": (1, 2, 3, 0) prints "(1.0, 2.0, 3.0)", and a colour
    /// with alpha 0 also prints three parts.
    /// </summary>
    public static string V(Vector4 v, string format = "0.0")
        => "(" + string.Join(", ", new[] { v.x, v.y, v.z, v.w }.Take(v.w == 0f ? 3 : 4).Select(x => x.ToString(format, System.Globalization.CultureInfo.InvariantCulture))) + ")";

    /// <summary>
    /// Each angle is rounded before the modulo, so 359.6 becomes 360 and then 0.
    /// </summary>
    static string Angles(Vector3 e) => V(new Vector3(Mathf.Round(e.x) % 360f, Mathf.Round(e.y) % 360f, Mathf.Round(e.z) % 360f), "0");

    public void Print()
    {
        // Objects of a scene loaded this frame only start in the next frame, so this call prints
        // nothing and the following one does.
        if (loaded)
        {
            loaded = false;
            return;
        }
        Line("screen", Describe());
        var brain = UnityEngine.Object.FindObjectOfType<CinemachineBrain>();
        // Printed at most every half second; the facing is the brain's world rotation.
        if (brain != null) Line("live camera", $"{brain.ActiveVirtualCamera?.VirtualCameraGameObject.name ?? "none"} facing {Angles(brain.transform.eulerAngles)}", 0.5f);
        // Sorting by name keeps the line from changing just because the objects were found in a
        // different order.
        var characters = UnityEngine.Object.FindObjectsOfType<Platformer.Components.BaseCharacterController3D>().Select(c => c.name).OrderBy(n => n);
        // When no characters are found, nothing is printed and the old text stays stored, so the
        // same list coming back is not printed again.
        if (characters.Any()) Line("characters", string.Join(", ", characters));
        var sun = UnityEngine.Object.FindObjectOfType<DayNightSystem>();
        if (sun != null)
        {
            // Dependent objects of every slot of every day, each counted once, and only those
            // active in the hierarchy.
            var shown = sun.days.SelectMany(d => d.timeSlots).SelectMany(s => s.dependentObjects).Distinct().Where(o => o != null && o.activeInHierarchy);
            Line("sun", Invariant($"{Describe(sun.gameObject)}, fog {RenderSettings.fogDensity:0.000}, showing {string.Join(", ", shown.Select(o => o.name).DefaultIfEmpty("nothing"))}"));
        }
        if (SceneManager.GetActiveScene().name != "Visuals") return;
        // && binds tighter than ||, so the tag check only applies to the third test. Objects
        // sharing a name share one key and one 1-second limit.
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                     .Where(go => go.GetComponent<Renderer>() != null || go.GetComponent<ParticleSystem>() != null || go.GetComponents<MonoBehaviour>().Any(b => b.GetType().Assembly == typeof(QuaroRaController).Assembly) && !go.CompareTag("QuaroRa")))
            Line(go.name, Describe(go), 1f);
    }

    /// Prints the line when it changed, but not sooner than `every` seconds after its last.
    void Line(string key, string now, float every = 0f)
    {
        // A key's first line always prints.
        if (last.TryGetValue(key, out var was) && (now == was.text || Time.unscaledTime - was.time < every)) return;
        last[key] = (now, Time.unscaledTime);
        // Newlines become spaces, so each change prints as one line.
        Console.WriteLine(Invariant($"[{Time.unscaledTime:0.00}] {key}: {now.Replace('\n', ' ')}"));
    }
}
