/*
 * Applies colors and a video clip to four masking images and a video player, driven by static
 * request methods that code can call without a reference to the component. Each setter stores a
 * value and marks it UPDATE or RESET. Update applies pending marks to this instance's images in
 * CheckMaskUpdate and then clears every mark in ResetMaskUpdate. Because the pending values and
 * marks are static, all instances share them, and the first instance to reach ResetMaskUpdate
 * clears them for the rest. Update also sets the background dim from options and ties the video's
 * speed and play state to the song.
 */
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using UnityEngine.Rendering.PostProcessing;
using FMODUnity;

namespace Rhythm 
{
    public class RhythmStencilMasks : MonoBehaviour 
    {
        /// <summary>
        /// FALSE leaves an image alone, UPDATE applies the stored static value, and RESET restores
        /// this instance's inspector color.
        /// </summary>
        private enum MaskUpdate 
        {
            FALSE,
            UPDATE,
            RESET
        }

        public RhythmController controller;
        public Image backgroundDim;

        /// <summary>
        /// When set, the inspector colors are re-sent as UPDATE requests every frame, so animating
        /// those serialized fields animates the masks; it also overrides any Set or Reset call made
        /// before this Update in the same frame.
        /// </summary>
        public bool allowVariableAnim;

        [Header("Masks")]
        public VideoPlayer video;
        public VideoClip videoClip;
        public bool loop;
        public bool playOnSongStart;
        public RawImage videoRenderTexture;
        public Color videoColor;

        [Space(20)]
        public Image backgroundFill;
        public Color backgroundFillColor;

        [Space(20)]
        public Image spriteOverlay;
        public Color spriteOverlayColor;

        [Space(20)]
        public Image enemyOverlay;
        public Color enemyOverlayColor;

        /// <summary>
        /// Pending values shared by every instance; each pairs with a MaskUpdate mark telling
        /// CheckMaskUpdate whether to apply it.
        /// </summary>
        private static VideoClip videoClipToPlay = default;
        private static bool videoClipLoop = false;
        private static MaskUpdate updateVideoClip = MaskUpdate.FALSE;

        private static Color videoSetColor;
        private static MaskUpdate updateVideoColor = MaskUpdate.FALSE;

        private static Color backgroundFillSetColor;
        private static MaskUpdate updateBackgroundFillColor = MaskUpdate.FALSE;

        private static Color spriteOverlaySetColor;
        private static MaskUpdate updateSpriteOverlayColor = MaskUpdate.FALSE;

        private static Color enemyOverlaySetColor;
        private static MaskUpdate updateEnemyOverlayColor = MaskUpdate.FALSE;

        /// <summary>
        /// Copies the inspector values into the static slots and marks everything UPDATE, then
        /// applies and clears at once, so the masks start from the inspector settings.
        /// </summary>
        private void Init() 
        {
            videoClipToPlay = videoClip;
            videoClipLoop = loop;
            videoSetColor = videoColor;
            backgroundFillSetColor = backgroundFillColor;
            spriteOverlaySetColor = spriteOverlayColor;
            enemyOverlaySetColor = enemyOverlayColor;

            if (playOnSongStart)
            {
                // Playback is then left to Update, which plays the video only while the song is
                // running.
                video.playOnAwake = false;
            }

            updateVideoColor = updateBackgroundFillColor = updateSpriteOverlayColor = updateEnemyOverlayColor = updateVideoClip = MaskUpdate.UPDATE;

            CheckMaskUpdate();
            ResetMaskUpdate();
        }

        /// <summary>
        /// Running Init on inspector edits applies them without entering play mode.
        /// </summary>
        void OnValidate() => Init();

        // Start is called before the first frame update
        void Start() => Init();

        // Update is called once per frame
        void Update() 
        {
            float dim = FileStorage.options.backgroundDimAmount * 0.01f;
            // Eases the 0-100 option into an alpha value with sin(x * pi / 2): 50 gives sin(pi /
            // 4), about 0.71, and 100 gives 1.
            dim = Mathf.Sin(dim * Mathf.PI / 2);
            backgroundDim.color = new Color(backgroundDim.color.r, backgroundDim.color.g, backgroundDim.color.b, dim);

            // Follows both the time scale and the tracker's pitch, so the video slows and stops
            // with the pause ramp.
            video.playbackSpeed = Time.timeScale * controller.songTracker.Pitch;

            // With playOnSongStart this check runs every frame, playing while a beatmap song plays
            // and pausing otherwise.
            if (playOnSongStart && QuaroRaController.isPlayingBeatmap && controller.song.isPlaying)
            {
                video.Play();
            }
            else if (playOnSongStart)
            {
                video.Pause();
            }

            if (allowVariableAnim)
            {
                UpdateAllMasks();
            }

            CheckMaskUpdate();

            ResetMaskUpdate();
        }

        void UpdateAllMasks()
        {
            SetVideoColor(videoColor);
            SetBackgroundFill(backgroundFillColor);
            SetEnemyOverlay(enemyOverlayColor);
            SetSpriteOverlay(spriteOverlayColor);
        }

        void CheckMaskUpdate()
        {
            // RESET uses this instance's own inspector color, not the static one.
            if (updateVideoColor == MaskUpdate.UPDATE) videoRenderTexture.color = videoSetColor;
            else if (updateVideoColor == MaskUpdate.RESET) videoRenderTexture.color = videoColor;
            if (updateBackgroundFillColor == MaskUpdate.UPDATE) backgroundFill.color = backgroundFillSetColor;
            else if (updateBackgroundFillColor == MaskUpdate.RESET) backgroundFill.color = backgroundFillColor;
            if (updateSpriteOverlayColor == MaskUpdate.UPDATE) spriteOverlay.color = spriteOverlaySetColor;
            else if (updateSpriteOverlayColor == MaskUpdate.RESET) spriteOverlay.color = spriteOverlayColor;
            if (updateEnemyOverlayColor == MaskUpdate.UPDATE) enemyOverlay.color = enemyOverlaySetColor;
            else if (updateEnemyOverlayColor == MaskUpdate.RESET) enemyOverlay.color = enemyOverlayColor;

            // The clip update runs after the color updates, so it overrides a video color set in
            // the same pass.
            if (updateVideoClip == MaskUpdate.UPDATE)
            {
                video.clip = videoClipToPlay;
                video.isLooping = videoClipLoop;
                if (video.clip != null)
                {
                    videoRenderTexture.color = videoSetColor;
                    video.Play();
                }
                else
                {
                    // With no clip, the render texture gets zero alpha.
                    videoRenderTexture.color = new Color(0, 0, 0, 0);
                }
            }
        }

        void ResetMaskUpdate()
        {
            updateVideoColor = updateBackgroundFillColor = updateSpriteOverlayColor = updateEnemyOverlayColor = updateVideoClip = MaskUpdate.FALSE;
        }

        /// <summary>
        /// Takes effect on the next Update of an instance, which starts the clip there if it is not
        /// null.
        /// </summary>
        public static void SetVideoClip(VideoClip clip, bool isLooping)
        {
            videoClipToPlay = clip;
            videoClipLoop = isLooping;
            updateVideoClip = MaskUpdate.UPDATE;
        }

        public static void SetVideoColor(Color color)
        {
            videoSetColor = color;
            updateVideoColor = MaskUpdate.UPDATE;
        }

        public static void ResetVideoColor()
        {
            updateVideoColor = MaskUpdate.RESET;
        }

        public static void SetBackgroundFill(Color color)
        {
            backgroundFillSetColor = color;
            updateBackgroundFillColor = MaskUpdate.UPDATE;
        }

        public static void ResetBackgroundFill() => updateBackgroundFillColor = MaskUpdate.RESET;

        public static void SetSpriteOverlay(Color color)
        {
            spriteOverlaySetColor = color;
            updateSpriteOverlayColor = MaskUpdate.UPDATE;
        }

        public static void ResetSpriteOverlay() => updateSpriteOverlayColor = MaskUpdate.RESET;

        public static void SetEnemyOverlay(Color color)
        {
            enemyOverlaySetColor = color;
            updateEnemyOverlayColor = MaskUpdate.UPDATE;
        }

        public static void ResetEnemyOverlay() => updateEnemyOverlayColor = MaskUpdate.RESET;
    }

}
