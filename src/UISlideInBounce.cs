/*
 * Puts the object at startingOffset on start and whenever it is disabled. BounceIn snaps it there,
 * and DOTween then eases it to the local origin over duration.
 */
using UnityEngine;
using DG.Tweening;

public class UISlideInBounce : MonoBehaviour
{
    public Vector2 startingOffset = Vector2.zero;
    public float duration;
    public Ease easeType;

    void Start()
    {
        Reset();
    }

    void OnDisable()
    {
        Reset();
    }

    public void Reset()
    {
        transform.localPosition = startingOffset;
    }

    public void BounceIn()
    {
        Reset();
        transform.DOLocalMove(Vector2.zero, duration).SetEase(easeType);
    }
}
