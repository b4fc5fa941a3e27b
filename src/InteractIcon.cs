/*
 * Draws a UI prompt that follows a trigger, grows toward 1.5 scale while the player is in the
 * trigger's area, and shrinks and destroys itself once it should close. The label shows the
 * trigger's name override, else a speaker's name, else the GameObject name, and the sprite cycles
 * through its frames about three times a second. audioOpened makes the open sound play once per
 * opening and the close or select sound once per closing. Init must set the trigger before
 * LateUpdate runs, since every frame reads it.
 */
using FMODUnity;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows that dialogue speech can be started. Graphic changes when prompt is active.
/// </summary>
public class InteractIcon : QuaroRa.UIFollowObject
{
    #region Public Variables

    [HideInInspector] public BaseInteractionTrigger trigger;
    [HideInInspector] public bool shouldClose = false;

    [SerializeField] public EventReference openEvent;
    [SerializeField] public EventReference closeEvent;
    [SerializeField] public EventReference selectEvent;
    #endregion

    #region Private Variables

    private bool audioOpened = false;

    private DialogueSpeaker speaker;
    private Vector3 finalsize = new Vector3(1.5f, 1.5f, 1.5f);
    private Vector3 velocity;

    private TextMeshProUGUI displayName, nameShadow;
    private Image icon;

    public List<Sprite> frames;
    private WrapCounter currentFrame;
    private float updateFrame;

    #endregion Private Variables

    #region Unity Builtins

    public void Init(BaseInteractionTrigger trigger, Vector3 offset)
    {
        Init(trigger.transform, offset);
        this.trigger = trigger;
    }
    public override void Start()
    {
        base.Start();

        transform.SetAsFirstSibling();
        // Starts at zero scale so it grows in; the object needs children named Name and
        // NameShadow.
        transform.localScale = Vector3.zero;

        displayName = transform.Find("Name").GetComponent<TextMeshProUGUI>();
        nameShadow = transform.Find("NameShadow").GetComponent<TextMeshProUGUI>();
        icon = GetComponent<Image>();
        icon.sprite = frames[0];

        currentFrame = new WrapCounter(frames.Count);
    }

    public override void LateUpdate()
    {
        base.LateUpdate();

        AnimateSprite();

        // Set DisplayName
        if (trigger.triggerNameOverride != "")
        {
            SetDisplayName(trigger.triggerNameOverride);
        }
        else if (speaker != null)
        {
            SetDisplayName(speaker.displayName);
        }
        else
        {
            SetDisplayName(name);
        }

        // Zoom in or out
        if (!trigger.playerInArea || !QuaroRaController.mainDialogueViewIsStoppable || shouldClose)
        {
            transform.localScale = Vector3.SmoothDamp(transform.localScale, Vector3.zero, ref velocity, 0.07f);
            if (audioOpened)
            {
                // Closing because shouldClose was set while the player is still inside plays the
                // select sound; any other close plays the close sound.
                if (shouldClose && trigger.playerInArea)
                {
                    RuntimeManager.PlayOneShot(selectEvent);
                    audioOpened = false;
                }
                else
                {
                    RuntimeManager.PlayOneShot(closeEvent);
                    audioOpened = false;
                }
            }
            // Destroyed once it has shrunk below half size rather than at zero, which SmoothDamp
            // only approaches.
            if (transform.localScale.x < 0.5f)
            {
                Destroy(gameObject);
            }
        }
        else
        {
            if (!audioOpened)
            {
                RuntimeManager.PlayOneShot(openEvent);
                audioOpened = true;
            }
            transform.localScale = Vector3.SmoothDamp(transform.localScale, finalsize, ref velocity, 0.07f);
        }
    }

    #endregion Unity Builtins

    #region Misc Functions

    private void SetDisplayName(string name)
    {
        displayName.text = name;
        nameShadow.text = name;
    }

    private void AnimateSprite()
    {
        // Unscaled time keeps the animation running when the time scale is 0; resetting to 0 drops
        // any time past 0.333.
        updateFrame += Time.unscaledDeltaTime;
        if (updateFrame >= 0.333f)
        {
            updateFrame = 0;
            currentFrame.Incr();
        }
        icon.sprite = frames[(int)currentFrame];
    }

    #endregion
}
