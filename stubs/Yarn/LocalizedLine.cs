// Stand-in for Yarn Spinner's Unity integration: a line as the views receive it, and an option.
using Yarn.Markup;

namespace Yarn.Unity
{
    public class LocalizedLine
    {
        /// <summary>The whole line with its markup attributes; a "Name: " prefix is the "character" attribute.</summary>
        public MarkupParseResult Text;
        public string CharacterName;

        public MarkupParseResult TextWithoutCharacterName
        {
            get
            {
                foreach (var attribute in Text.Attributes)
                {
                    if (attribute.Name == "character")
                        return Text.DeleteRange(attribute);
                }
                return Text;
            }
        }

        /// <summary>Parses markup and splits off "Name:" the way a line's speaker is written.</summary>
        internal static LocalizedLine FromText(string rawText)
        {
            var text = MarkupParseResult.Parse(rawText);
            string characterName = null;
            int colon = text.Text.IndexOf(':');
            if (colon > 0)
            {
                characterName = text.Text.Substring(0, colon).Trim();
                int end = colon + 1;
                while (end < text.Text.Length && char.IsWhiteSpace(text.Text[end]))
                    end++;
                var properties = new System.Collections.Generic.Dictionary<string, MarkupValue>
                {
                    ["name"] = MarkupValue.Parse("\"" + characterName + "\""),
                };
                text.Attributes.Insert(0, new MarkupAttribute("character", 0, end, properties));
            }
            return new LocalizedLine { Text = text, CharacterName = characterName };
        }
    }

    public class DialogueOption
    {
        public int DialogueOptionID;
        public LocalizedLine Line;
    }
}
