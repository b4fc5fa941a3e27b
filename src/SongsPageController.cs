/*
 * Fills each song text with the song's title and a smaller description, and shows only the songs
 * marked unlocked in saved progress.
 */
using UnityEngine;
using TMPro;

public class SongsPageController : MonoBehaviour
{
    public TextMeshPro[] songsUnlockedTexts;

    void Start()
    {
        SongDefinitions songList = QuaroRaController.GetFullStorySongList();
        for (int i = 0; i < songList.definitions.Length; i++)
        {
            TextMeshPro songText = songsUnlockedTexts[i];
            SongDefinition definition = songList.definitions[i];
            // Index i ties the definition, its text object and its saved stats together, so the
            // three lists must share one order.
            bool isUnlocked = FileStorage.progress.songStats[i].isUnlocked;
            
            songText.text = definition.title + "\n<size=75%>" + definition.description + "</size>";
            songText.gameObject.SetActive(isUnlocked);
        }
    }
}
