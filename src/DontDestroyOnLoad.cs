/*
 * Keeps a single tagged object alive across scenes: an instance that finds another with its tag
 * destroys itself, and the survivor is destroyed once the main menu is active.
 */
using UnityEngine;

public class DontDestroyOnLoad : MonoBehaviour
{
    public string tag = "QuaroRa";

    private void Awake()
    {
        var objs = GameObject.FindGameObjectsWithTag(tag);
        if (objs.Length > 1)
            Destroy(this.gameObject);
        DontDestroyOnLoad(this.gameObject);
    }
    private void Update()
    {
        var scene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
        if (scene.name == "DEMO_MainMenu")
        {
            Destroy(this.gameObject);
        }
    }
}
