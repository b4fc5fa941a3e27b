// Stand-in for TextMesh Pro (TMPro): TMP_InputField, an editable text box. It is focused while it
// is the event system's selected object; while focused, the printable keys pressed this frame are
// typed into its text (letters in capitals with a shift key held) and Backspace deletes.
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        [SerializeField] protected string m_Text = "";

        public string text
        {
            get => m_Text;
            set => m_Text = value ?? "";
        }

        public bool isFocused => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

        void Update()
        {
            if (!isFocused)
                return;
            if (Input.GetKeyDown(KeyCode.Backspace) && m_Text.Length > 0)
                m_Text = m_Text.Substring(0, m_Text.Length - 1);
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            // Printable keys have their character's code.
            for (int code = 32; code < 127; code++)
            {
                if (!Input.GetKeyDown((KeyCode)code))
                    continue;
                char c = (char)code;
                m_Text += shift ? char.ToUpperInvariant(c) : c;
            }
        }
    }
}
