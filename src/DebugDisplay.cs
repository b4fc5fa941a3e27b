/*
 * One line of debug text on screen, set from anywhere. Callers may set it every frame, so the
 * text is only passed on (to the log) when it changes.
 */
using UnityEngine;

public static class DebugDisplay
{
    static string text = "";

    public static void SetText(string newText)
    {
        if (newText == text)
        {
            return;
        }

        text = newText;
        Debug.Log(text);
    }
}
