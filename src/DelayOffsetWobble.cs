/*
 * Jitters the object around its starting world position and sets that position every frame. A new
 * offset is picked every 0.042 to 0.12 unscaled seconds: Y within ±30, and X within half of Y's
 * size, so Y 20 allows X from -10 to 10.
 */
using UnityEngine;

public class DelayOffsetWobble : MonoBehaviour
{
    float timer;
    float offsetY;
    float offsetX;
    Vector3 startPosition;
    void Start()
    {
        startPosition = transform.position;    
    }

    void Update()
    {
        if (timer <= 0)
        {
            offsetY = Random.Range(-30f, 30f);
            offsetX = Random.Range(-(offsetY / 2), offsetY / 2);
            timer = Random.Range(0.042f, 0.12f);
        }
        else timer -= Time.unscaledDeltaTime;

        transform.position = new Vector3(startPosition.x + offsetX, startPosition.y + offsetY, startPosition.z);
    }
}
