/*
 * Idle bird that takes flight once something enters its trigger. It turns away from the intruder,
 * switches to its flying animation and plays a flap sound. It then climbs diagonally, speeding up,
 * until its lifespan runs out and it is destroyed. Each frame its sprite flips depending on which
 * side of the camera's view it faces.
 */
using System.Linq;
using UnityEngine;
using Platformer.Common;

using FMODUnity;

public class WildlifeBehaviorBird : MonoBehaviour
{
    public float maxVelocity = 10.0f;
    public float accelTime = 2.0f;
    public float lifespan = 20.0f;

    public string idleAnim;
    public string flyingAnim;

    public EventReference flapSFX; 

    Animator animator;
    SpriteRenderer sprite;
    float velocity;
    float timer;
    bool init;
    bool isFlying;
    void Start()
    {
        animator = GetComponent<Animator>();
        sprite = GetComponentInChildren<SpriteRenderer>();
        // A small random size change and a random idle start time keep birds from looking
        // identical.
        sprite.transform.localScale += Vector3.one * Random.Range(-0.02f, 0.01f);
        animator.Play(idleAnim, 0, Random.Range(0.0f, 1.0f));
    }
    void Update()
    {
        if(Vector3.SignedAngle(Camera.main.transform.forward.onlyXZ(), transform.forward.onlyXZ(), Vector3.up) > 0)
        {
            sprite.flipX = false;
        }
        else
        {
            sprite.flipX = true;
        }


        if (isFlying)
        {
            if (timer < lifespan)
            {
                timer += Time.deltaTime;

                // With accelTime 2, at timer 1 each frame closes half the gap to maxVelocity, and
                // from timer 2 on velocity equals maxVelocity.
                velocity = Mathf.Lerp(velocity, maxVelocity, timer / accelTime);
                Vector3 move = (transform.forward + transform.up) * velocity;
                transform.position += move * Time.deltaTime;
            }
            else Destroy(gameObject);
        }
    }
    private void LateUpdate()
    {
        init = true;
    }
    private void OnTriggerEnter(Collider other)
    {
        // init only turns true after the first LateUpdate, so trigger contacts in the first frame
        // are ignored.
        if(!isFlying && init)
        {
            //turn away from object
            var dir = transform.position - other.transform.position;
            transform.rotation = Quaternion.LookRotation(dir.onlyXZ(), Vector3.up);

            animator.Play(flyingAnim, 0);
            RuntimeManager.PlayOneShot(flapSFX);

            isFlying = true;

        }
    }
}
