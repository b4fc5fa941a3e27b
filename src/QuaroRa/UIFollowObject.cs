/*
 * Keeps a UI element on an overlay canvas at the screen position of a world transform plus an
 * offset, recomputed every LateUpdate.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuaroRa
{
    /// <summary>
    /// For use in objects that need to follow objects that aren't UI, like speechBubbles following characters.
    /// </summary>
    public class UIFollowObject : MonoBehaviour
    {
        [HideInInspector]
        public Transform follow;
        [HideInInspector]
        public Vector3 offset;
        [HideInInspector]
        public Canvas canvas;
        [HideInInspector]
        public Camera cameraFollow;

        public void Init(Transform follow, Vector3 offset)
        {
            this.follow = follow;
            this.offset = offset;
        }

        /// <summary>
        /// Finds the OverlayUI-tagged canvas and the MainCamera-tagged camera by tag, reparents
        /// without keeping world position, and parks the element at (-100, -100) until the first
        /// follow update.
        /// </summary>
        public virtual void Start()
        {
            canvas = GameObject.FindGameObjectWithTag("OverlayUI").GetComponent<Canvas>();
            cameraFollow = GameObject.FindGameObjectWithTag("MainCamera").GetComponent<Camera>();
            this.transform.SetParent(canvas.transform, false);

            this.transform.position = new Vector3(-100, -100, 0);
        }

        public virtual void LateUpdate()
        {
            // The offset is added in world units before projection. With no follow target, or a
            // destroyed one, the element stays where it is.
            if (follow)
            {
                Vector3 followAbsolute = new Vector3(follow.position.x + offset.x, follow.position.y + offset.y, follow.position.z + offset.z);
                transform.position = cameraFollow.WorldToScreenPoint(followAbsolute);
            }
        }
    }
}
