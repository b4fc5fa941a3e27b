/*
 * A title with its description text, as shown on a setlist intermission event option.
 */
[System.Serializable]
public class TitleAndDescription
{
    public string title;
    public string description;
}
