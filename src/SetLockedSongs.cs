using UnityEngine;

public class SetLockedSongs : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        FileStorage.variables.LockSong("Motherbound", true);
    }
}
