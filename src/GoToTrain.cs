using Rewired;
using UnityEngine;

public class GoToTrain : MonoBehaviour
{
    private float timer = 6;
    bool load;

    // Start is called before the first frame update
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        timer -= Time.unscaledDeltaTime;
        if (timer < 0 && !load)
        {
            load = true;
            LevelManager.LoadLevel(QuaroRaController.mainMenuScene, 0, true, false);
        }
    }
}
