// Prints what is on screen whenever it changes: the images (sprite and alpha) and texts of the active UI.
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public sealed class ScreenPrinter
{
    string last = "";

    public static string Describe()
    {
        var parts = UnityEngine.Object.FindObjectsOfType<Graphic>().Where(g => g.enabled).Select(Describe).Where(s => s != null);
        return string.Join(" | ", parts);
    }

    static string Describe(Graphic g)
    {
        switch (g)
        {
            case Image image: return $"{g.name}: {(image.sprite ? image.sprite.name : "none")} alpha {image.color.a:0.0}";
            case TMP_Text text: return $"{g.name}: \"{text.GetParsedText()}\"";
            default: return null;
        }
    }

    public void Print()
    {
        string now = Describe();
        if (now == last) return;
        last = now;
        Console.WriteLine($"[{Time.unscaledTime:0.00}] screen: {now}");
    }
}
