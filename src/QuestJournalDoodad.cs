/*
 * A drawing on a quest journal page that quest nodes reveal or hide by name. It shows or hides its
 * renderers rather than its object, so the page still finds it in GetComponentsInChildren while it
 * is hidden; Reset returns it to how the page prefab had it.
 */
using UnityEngine;

public class QuestJournalDoodad : MonoBehaviour
{
    private Renderer[] renderers;
    private bool[] startVisible;

    private void Awake()
    {
        Init();
    }

    private void Init()
    {
        if (renderers != null)
        {
            return;
        }
        renderers = GetComponentsInChildren<Renderer>(true);
        startVisible = new bool[renderers.Length];
        for (int i = 0; i < renderers.Length; i++)
        {
            startVisible[i] = renderers[i].enabled;
        }
    }

    public void Reveal()
    {
        Init();
        foreach (Renderer r in renderers)
        {
            r.enabled = true;
        }
    }

    public void Hide()
    {
        Init();
        foreach (Renderer r in renderers)
        {
            r.enabled = false;
        }
    }

    public void Reset()
    {
        Init();
        for (int i = 0; i < renderers.Length; i++)
        {
            renderers[i].enabled = startVisible[i];
        }
    }
}
