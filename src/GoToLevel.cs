using Rewired;
using UnityEngine;

public class GoToLevel : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void GoBaby()
    {
        LevelManager.LoadLevel("DEV_RHYTHM", 0, true, false);
    }
}
