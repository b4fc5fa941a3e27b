/*
 * Turns Yarn markup attributes into small immutable effect records that hold a character range and
 * the effect's settings. It also has a struct that turns per-character shake and wave settings
 * into vertex offsets. Each Parse reads the attribute's properties and falls back to a default for
 * anything missing. Most parsers log an error for unknown keys or non-numeric values, and each
 * builds its record with the start shifted by the caller's offset. The records have no behaviour
 * of their own, so whatever applies them reads start, length and the value fields.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Yarn.Markup;

/// <summary>
/// Store a generic effect with its start position and length in the text
/// </summary>
public abstract class EffectBase
{
    /// <summary>
    /// Index of the first affected character, already shifted by the offset given to Parse.
    /// </summary>
    public readonly int start;
    public readonly int length;
    /// <summary>
    /// Computed on each read, e.g. start 3 and length 4 give end 7.
    /// </summary>
    public int end => start + length;

    public EffectBase(int start, int length)
    {
        this.start = start;
        this.length = length;
    }
}

/// <summary>
/// Per-character shake and wave values used when animating text
/// </summary>
internal struct CharacterEffectInfo
{
    public float shakeAmount;
    public float waveAmount;
    public float waveSpeed;

    /// <summary>
    /// insideUnitCircle is a 2D point with z left at 0, so the offset stays in the text plane and
    /// its length never exceeds shakeAmount; a new random point is drawn on every call.
    /// </summary>
    public Vector3 GetShakeOffset()
    {
        return shakeAmount * UnityEngine.Random.insideUnitCircle;
    }

    public Vector3 GetWaveOffset(float animationTimer, int index)
    {
        // The character index shifts the phase so neighbouring characters move out of step. With
        // waveSpeed 1, timer 0 and index 0 the cosine is 1 and the offset is waveAmount straight
        // up, while index 1 gives cos(1), about 0.54 of it. The timer is scaled by 6 before
        // waveSpeed multiplies the whole phase.
        return waveAmount * Mathf.Cos(waveSpeed * (6f * animationTimer + index)) * Vector3.up;
    }
}


/// <summary>
/// For [shake amount=1.0 /]
/// </summary>
public class ShakeEffect : EffectBase
{
    public readonly float amount;

    public ShakeEffect (int start, int length, float amount) : base(start, length)
    {
        this.amount = amount;
    }

    /// <summary>
    /// Starts from an amount of 0.5 so a shake tag with no properties still moves; an integer
    /// property is widened to float.
    /// </summary>
    public static ShakeEffect Parse (int offset, MarkupAttribute attribute)
    {
        float amount = 0.5f;
        foreach (KeyValuePair<string, MarkupValue> property in attribute.Properties)
        {
            switch (property.Key)
            {
                case "amount":
                    switch (property.Value.Type)
                    {
                        case MarkupValueType.Integer:
                            amount = property.Value.IntegerValue;
                            break;
                        case MarkupValueType.Float:
                            amount = property.Value.FloatValue;
                            break;
                        // A non-numeric value is reported and the previous amount is kept.
                        default:
                            Debug.LogError($"'{attribute.Name}' property 'amount' must be an integer or float value");
                            break;
                    }
                    break;

                default:
                    Debug.LogError($"Unknown '{attribute.Name}' property '{property.Key}' (did you mean 'amount'?)");
                    break;
            }
        }
        // Start is the attribute position minus offset, e.g. position 12 with offset 5 gives 7.
        return new ShakeEffect(attribute.Position - offset, attribute.Length, amount);
    }
}
/// <summary>
/// For [pause value=1.0 /]
/// </summary>
public class PauseEffect : EffectBase
{
    public readonly float value;

    public PauseEffect(int start, int length, float value) : base(start, length)
    {
        this.value = value;
    }

    public static PauseEffect Parse(int offset, MarkupAttribute attribute)
    {
        // -1 marks "not given" so the check after the loop can spot a missing value.
        float value = -1;
        foreach (KeyValuePair<string, MarkupValue> property in attribute.Properties)
        {
            switch (property.Key)
            {
                case "value":
                    switch (property.Value.Type)
                    {
                        case MarkupValueType.Integer:
                            value = property.Value.IntegerValue;
                            break;
                        case MarkupValueType.Float:
                            value = property.Value.FloatValue;
                            break;
                        default:
                            Debug.LogError($"'pause' property 'value' must be an integer or float value");
                            break;
                    }
                    break;

                default:
                    Debug.LogError($"Unknown 'pause' property '{property.Key}' (did you mean 'value'?)");
                    break;
            }
        }

        // Because -1 is the marker, an explicit value of -1 is handled the same as no value: it
        // also becomes 0, with the error logged.
        if (value == -1)
        {
            Debug.LogError($"'pause' property 'value' was not specified, defaulting to 0");
            value = 0; // Or whatever we default to
        }
        return new PauseEffect(attribute.Position - offset, attribute.Length, value);
    }
}
/// <summary>
/// For [speed value=1.0 /]
/// </summary>
public class SpeedEffect : EffectBase
{
    public readonly float value;

    public SpeedEffect (int start, int length, float value) : base(start, length)
    {
        this.value = value;
    }

    public static SpeedEffect Parse(int offset, MarkupAttribute attribute)
    {
        // Uses the same -1 marker as the pause parser, so after the loop a missing or -1 value
        // falls back to 0.
        float value = -1;
        foreach (KeyValuePair<string, MarkupValue> property in attribute.Properties)
        {
            switch (property.Key)
            {
                case "value":
                    switch (property.Value.Type)
                    {
                        case MarkupValueType.Integer:
                            value = property.Value.IntegerValue;
                            break;
                        case MarkupValueType.Float:
                            value = property.Value.FloatValue;
                            break;
                        default:
                            Debug.LogError($"'{attribute.Name}' property 'value' must be an integer or float value");
                            break;
                    }
                    break;

                default:
                    Debug.LogError($"Unknown 'speed' property '{property.Key}' (did you mean 'value'?)");
                    break;
            }
        }

        if (value == -1)
        {
            Debug.LogError($"'speed' property 'value' was not specified, defaulting to 0");
            value = 0; // Or whatever we default to
        }
        return new SpeedEffect(attribute.Position - offset, attribute.Length, value);
    }
}
/// <summary>
/// For [wave amount=1.0 speed=1.0 /]
/// </summary>
public class WaveEffect : EffectBase
{
    public readonly float amount;
    public readonly float speed;
    public WaveEffect (int start, int length, float amount, float speed) : base(start, length)
    {
        this.amount = amount;
        this.speed = speed;
    }

    public static WaveEffect Parse(int offset, MarkupAttribute attribute)
    {
        // With these defaults, a wave tag with no properties moves by 0.5 at speed 1; either
        // property may be set on its own.
        float amount = 0.5f;
        float speed = 1f;

        foreach (KeyValuePair<string, MarkupValue> property in attribute.Properties)
        {
            switch (property.Key)
            {
                case "amount":
                    switch (property.Value.Type)
                    {
                        case MarkupValueType.Integer:
                            amount = property.Value.IntegerValue;
                            break;
                        case MarkupValueType.Float:
                            amount = property.Value.FloatValue;
                            break;
                        default:
                            Debug.LogError($"'{attribute.Name}' property 'amount' must be an integer or float value");
                            break;
                    }
                    break;
                case "speed":
                    switch (property.Value.Type)
                    {
                        case MarkupValueType.Integer:
                            speed = property.Value.IntegerValue;
                            break;
                        case MarkupValueType.Float:
                            speed = property.Value.FloatValue;
                            break;
                        default:
                            Debug.LogError($"'{attribute.Name}' property 'speed' must be an integer or float value");
                            break;
                    }
                    break;

                default:
                    Debug.LogError($"Unknown '{attribute.Name}' property '{property.Key}' (did you mean 'amount' or 'speed'?)");
                    break;
            }
        }
        return new WaveEffect(attribute.Position - offset, attribute.Length, amount, speed);
    }
}

/// <summary>
/// For [interrupt /]
/// </summary>
public class InterruptEffect : EffectBase
{
    public InterruptEffect(int start, int length) : base(start, length)
    {
    }

    /// <summary>
    /// Takes no properties; any that are present are ignored without a log.
    /// </summary>
    public static InterruptEffect Parse(int offset, MarkupAttribute attribute)
    {
        return new InterruptEffect(attribute.Position - offset, attribute.Length);
    }
}
/// <summary>
/// For [camera_shake]
/// </summary>
public class CameraShakeEffect : EffectBase
{
    public readonly float amount;

    public CameraShakeEffect(int start, int length, float amount) : base(start, length)
    {
        this.amount = amount;
    }
    public static CameraShakeEffect Parse(int offset, MarkupAttribute attribute)
    {
        // Unlike the other parsers this one logs nothing: unknown keys and non-numeric amounts are
        // skipped, and a missing or -1 amount ends up 0.
        float amount = -1;
        foreach (KeyValuePair<string, MarkupValue> property in attribute.Properties)
        {
            switch (property.Key)
            {
                case "amount":
                    switch (property.Value.Type)
                    {
                        case MarkupValueType.Integer:
                            amount = property.Value.IntegerValue;
                            break;
                        case MarkupValueType.Float:
                            amount = property.Value.FloatValue;
                            break;
                    }
                    break;
            }
        }

        if (amount == -1)
        {
            amount = 0;
        }

        return new CameraShakeEffect(attribute.Position - offset, attribute.Length, amount);
    }
}
/// <summary>
/// For [sideBySide /]
/// </summary>
public class SideBySideEffect : EffectBase
{
    public SideBySideEffect(int start, int length) : base(start, length)
    {
    }

    public static SideBySideEffect Parse(int offset, MarkupAttribute attribute)
    {
        // Like the interrupt tag, only the range is kept and any properties are ignored.
        return new SideBySideEffect(attribute.Position - offset, attribute.Length);
    }
}
