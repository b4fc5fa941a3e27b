/*
 * Moves the object in a loop on its local position: a vertical sine of bobAmount plus a cosine a
 * third as large on X or Z. The timer wraps to 0..2π, so with bobAmount 0.5 the object goes ±0.5
 * vertically and about ±0.167 sideways.
 */
using UnityEngine;

public class CameraBob : MonoBehaviour
{
    public bool xaxis = true;
    public float bobSpeed = 4.8f;
    public float bobAmount = 0.5f;

    private Vector3 restPosition;
    float bobAmountX;
    private float timer;
    void Awake()
    {
        restPosition = transform.localPosition;
        bobAmountX = bobAmount / 3;
    }

    void Update()
    {
        timer += bobSpeed * Time.deltaTime;
        timer = Mathf.Repeat(timer, Mathf.PI * 2);
        if (xaxis)
            transform.localPosition = new Vector3(Mathf.Cos(timer) * bobAmountX, restPosition.y + Mathf.Sin(timer) * bobAmount, restPosition.z);
        else
            transform.localPosition = new Vector3(restPosition.x, restPosition.y + Mathf.Sin(timer) * bobAmount, Mathf.Cos(timer) * bobAmountX);
    }
}
