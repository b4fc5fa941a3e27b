using UnityEngine;

public class CutsceneVignette : MonoBehaviour
{
    public float disabledScale;
    private Vector3 enabledScale;
    private float yscale;
    private float velocity;

    void Start()
    {
        enabledScale = transform.localScale;
        yscale = disabledScale;
    }
    void Update()
    {
        float targetYScale = disabledScale;
        if(!QuaroRaController.playerCanMove && !QuaroRaController.mainDialogueViewIsStoppable) { //if npc dialogue alt time :)
            targetYScale = enabledScale.y; //we check if the controller can move cus that means the video is not playing so we can check there
        }
        yscale = Mathf.SmoothDamp(yscale, targetYScale, ref velocity, 0.33f);
        transform.localScale = new Vector3(enabledScale.x, yscale, enabledScale.z);
    }
}
