/*
 * On Start, writes the high and low attack control hints for saved keyboard layout index 0, 1 or 2
 * into the text element; any other index leaves the text as it was authored. The run of newlines
 * pushes the two hints apart.
 */
using System.Runtime.ExceptionServices;
using TMPro;
using UnityEngine;

public class Change : MonoBehaviour
{
    public TextMeshProUGUI text;

    private void Start()
    {
        if(FileStorage.options.keyboardLayoutIndex == 0)
        {
            text.text = "D/K/E/I or FACE BUTTONS for HIGH ATTACKS\n\n\n\n\n\n\n\nF/J or D-PAD for LOW ATTACKS";
        }

        if (FileStorage.options.keyboardLayoutIndex == 1)
        {
            text.text = "I/J/K or BUMPERS for HIGH ATTACKS\n\n\n\n\n\n\n\nD/E/F or FACE BUTTONS/D-PAD for LOW ATTACKS";
        }

        if (FileStorage.options.keyboardLayoutIndex == 2)
        {
            text.text = "D/K/E/I or Y/D-PAD UP for HIGH ATTACKS\n\n\n\n\n\n\n\nF/J or A/D-PAD LOW for LOW ATTACKS";
        }
    }
}
