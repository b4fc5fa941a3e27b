// Runs the frames of the host and presses the keys of an input script at their times.
// An input script has one event a line: the time in seconds, a KeyCode name, and optionally `down` or
// `up` (without it, a press of one frame); or the time, `axis:NAME` (such as `axis:Mouse X`) and the value the
// axis moves to.
// A # starts a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;

public sealed class InputEvent
{
    public float time;
    public KeyCode key;
    public bool? down;   // null: press for one frame
    public string axis;  // set: the axis moves to value
    public float value;
}

public static class InputScript
{
    public static List<InputEvent> Read(string file) => Parse(File.ReadAllLines(file));

    public static List<InputEvent> Parse(IEnumerable<string> lines)
    {
        var events = new List<InputEvent>();
        foreach (string raw in lines)
        {
            string line = raw.Split('#')[0].Trim();
            if (line.Length == 0) continue;
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (parts[1].StartsWith("axis:", StringComparison.OrdinalIgnoreCase))
            {
                events.Add(new InputEvent { time = float.Parse(parts[0], CultureInfo.InvariantCulture), axis = string.Join(" ", parts, 1, parts.Length - 2).Substring(5), value = float.Parse(parts[^1], CultureInfo.InvariantCulture) });
                continue;
            }
            events.Add(new InputEvent
            {
                time = float.Parse(parts[0], CultureInfo.InvariantCulture),
                key = Enum.Parse<KeyCode>(parts[1], true),
                down = parts.Length > 2 ? parts[2].Equals("down", StringComparison.OrdinalIgnoreCase) : (bool?)null,
            });
        }
        return events.OrderBy(e => e.time).ToList();
    }
}

public static class Player
{
    /// Runs `seconds` of frames (unscaled time), pressing the script's keys when their time comes.
    public static void Run(float seconds, IList<InputEvent> script = null, Action afterFrame = null)
    {
        var pending = new Queue<InputEvent>(script ?? new List<InputEvent>());
        var tapped = new List<KeyCode>();
        float end = Time.unscaledTime + seconds;
        while (Time.unscaledTime + Host.FrameLength / 2 < end && !Host.QuitRequested)
        {
            foreach (KeyCode key in tapped) Host.ReleaseKey(key);
            tapped.Clear();
            while (pending.Count > 0 && pending.Peek().time <= Time.unscaledTime + Host.FrameLength / 2)
            {
                InputEvent e = pending.Dequeue();
                if (e.axis != null) Host.SetAxis(e.axis, e.value);
                else if (e.down == false) Host.ReleaseKey(e.key);
                else Host.PressKey(e.key);
                if (e.axis == null && e.down == null) tapped.Add(e.key);
            }
            Host.Step();
            afterFrame?.Invoke();
        }
    }
}
