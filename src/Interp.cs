/*
 * Provides easing curves over a 0 to 1 progress value, plus two small counters. OnceCounter counts
 * a float down to zero once, and WrapCounter steps an index within a fixed count, either wrapping
 * or stopping at the ends.
 */
using UnityEngine;


static public class Interp
{
    public delegate float EaseFunction(float progress);

    static public float Invert(float progress)
    {
        return 1 - progress;
    }

    /// <summary>
    /// Each curve gets the raw progress, not a rescaled one; split only decides which curve
    /// answers.
    /// </summary>
    static public float OutIn(EaseFunction @out, EaseFunction @in, float split, float progress)
    {
        if (progress <= split)
        {
            return @out(progress);
        }

        return @in(progress);
    }

    static public float InQuad(float progress)
    {
        return progress * progress;
    }

    static public float OutQuad(float progress)
    {
        float rem = 1 - progress;
        return 1 - (rem * rem);
    }

    /// <summary>
    /// Each half is remapped to 0 to 1 and scaled back, e.g. 0.25 gives InQuad(0.5)/2 = 0.125 and
    /// 0.75 gives OutQuad(0.5)/2 + 0.5 = 0.875.
    /// </summary>
    static public float InOutQuad(float progress)
    {
        if (progress < 0.5f)
        {
            return InQuad(progress * 2) / 2;
        }
        else
        {
            return OutQuad(progress * 2 - 1) / 2 + 0.5f;
        }
    }

    /// <summary>
    /// Mirror of InOutQuad: fast at both ends and slow in the middle, e.g. 0.25 gives
    /// OutQuad(0.5)/2 = 0.375.
    /// </summary>
    static public float OutInQuad(float progress)
    {
        if (progress < 0.5f)
        {
            return OutQuad(progress * 2) / 2;
        }
        else
        {
            return InQuad(progress * 2 - 1) / 2 + 0.5f;
        }
    }

    static public float OutCube(float progress)
    {
        float rem = 1 - progress;
        return 1 - (rem * rem * rem);
    }
}

public struct OnceCounter
{
    public float value;

    public bool Done
    {
        get { return value == 0; }
    }

    public static implicit operator OnceCounter(float value)
    {
        return new OnceCounter(value);
    }

    public static implicit operator float(OnceCounter c)
    {
        return c.value;
    }

    /// <summary>
    /// A counter converts to true once it is done, so a plain if on the counter tests for finished.
    /// </summary>
    public static implicit operator bool(OnceCounter c)
    {
        return c.Done;
    }

    public OnceCounter(float value)
    {
        this.value = value;
    }

    /// <summary>
    /// Returns true only on the call that brings the value to zero; later calls return false. E.g.
    /// 0.5 with delta 0.2 needs three calls, giving 0.3, 0.1, then 0 with true.
    /// </summary>
    public bool Decr(float delta)
    {
        if (value > 0)
        {
            value = Mathf.MoveTowards(value, 0, delta);

            return value == 0;
        }

        return false;
    }
}

public struct WrapCounter
{
    public enum ChangeResult
    {
        Nothing,
        Changed,
        Wrapped,
    }

    public int count;
    public int value;

    public static implicit operator int(WrapCounter c)
    {
        return c.value;
    }

    public bool atMin
    {
        get { return value == 0; }
    }

    public bool atMax
    {
        get { return value == count - 1; }
    }

    public bool atBounds
    {
        get { return atMin || atMax; }
    }

    public WrapCounter(int count)
    {
        this.count = count;
        this.value = 0;
    }

    public WrapCounter(int count, int value)
    {
        this.count = count;
        // The start value is reduced modulo count, e.g. count 4 and value 6 gives 2.
        this.value = value % count;
    }

    /// <summary>
    /// Past the top it either wraps to 0 and reports Wrapped, or stays at count - 1 and reports
    /// Nothing.
    /// </summary>
    public ChangeResult Incr(bool wraps = true)
    {
        value += 1;
        if (value >= count)
        {
            if (wraps)
            {
                value = 0;
                return ChangeResult.Wrapped;
            }
            else
            {
                value = count - 1;
                return ChangeResult.Nothing;
            }
        }

        return ChangeResult.Changed;
    }

    public ChangeResult Decr(bool wraps = true)
    {
        value -= 1;
        if (value < 0)
        {
            if (wraps)
            {
                value = count - 1;
                return ChangeResult.Wrapped;
            }
            else
            {
                value = 0;
                return ChangeResult.Nothing;
            }
        }

        return ChangeResult.Changed;
    }
}

public static class ChangeResultMethods
{
    /// <summary>
    /// Wrapped also counts as a change; only Nothing returns false.
    /// </summary>
    public static bool Changed(this WrapCounter.ChangeResult result)
    {
        return result != WrapCounter.ChangeResult.Nothing;
    }

    public static bool Wrapped(this WrapCounter.ChangeResult result)
    {
        return result == WrapCounter.ChangeResult.Wrapped;
    }
}
