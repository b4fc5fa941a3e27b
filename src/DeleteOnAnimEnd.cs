/*
 * Gives a spawned sprite effect a random scale and facing once at start, and removes its parent
 * object when Delete is called.
 */
using UnityEngine;

public class DeleteOnAnimEnd : MonoBehaviour
{
    public bool randomizeSize = false;
    public bool randomizeOrientation = false;

    private SpriteRenderer sprite;


    void Start()
    {
        if (randomizeSize)
        {
            // Each axis gets its own factor between 0.75 and 1.25, so the aspect ratio can change;
            // z is left as is.
            transform.localScale = Vector3.Scale(transform.localScale, new Vector3(Random.Range(0.75f, 1.25f), Random.Range(0.75f, 1.25f), 1));
        }

        if (randomizeOrientation)
        {
            sprite = GetComponent<SpriteRenderer>();

            if (sprite)
            {
                sprite.flipX = Random.Range(0, 2) > 0;
            }
            else
            {
                // With no SpriteRenderer, the integer Random.Range gives -1 or 0 and Mathf.Sign(0)
                // is 1, so x is mirrored about half the time.
                transform.localScale = Vector3.Scale(transform.localScale, new Vector3(Mathf.Sign(Random.Range(-1, 1)), 1, 1));
            }
        }
    }

    void Update()
    {
        
    }

    public void Delete()
    {
        Destroy(transform.parent.gameObject);
    }
}
