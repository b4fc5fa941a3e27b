/*
 * Reparents a transform and resets its local position, rotation and scale, so it sits at the
 * parent's origin at unit size.
 */
using UnityEngine;

public static class ObjectAttachment {
    public static void AttachToObjectAndResetTransform(Transform Transform, Transform ParentTransform) {
        Transform.SetParent(ParentTransform);
        Transform.localPosition = Vector3.zero;
        Transform.localScale = Vector3.one;
        Transform.localRotation = Quaternion.identity;
    }
}
