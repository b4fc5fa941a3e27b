// Stand-in for the Yarn Spinner dialogue runtime: line markup ([name prop=value]text[/name],
// [name /], [/]) parsed into plain text plus attributes whose positions count plain characters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Yarn.Markup
{
    public enum MarkupValueType
    {
        Integer,
        Float,
        String,
        Bool,
    }

    public struct MarkupValue
    {
        public MarkupValueType Type { get; internal set; }
        public int IntegerValue { get; internal set; }
        public float FloatValue { get; internal set; }
        public string StringValue { get; internal set; }
        public bool BoolValue { get; internal set; }

        internal static MarkupValue Parse(string text)
        {
            if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"')
                return new MarkupValue { Type = MarkupValueType.String, StringValue = text.Substring(1, text.Length - 2) };
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
                return new MarkupValue { Type = MarkupValueType.Integer, IntegerValue = i };
            if (float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f))
                return new MarkupValue { Type = MarkupValueType.Float, FloatValue = f };
            if (bool.TryParse(text, out bool b))
                return new MarkupValue { Type = MarkupValueType.Bool, BoolValue = b };
            return new MarkupValue { Type = MarkupValueType.String, StringValue = text };
        }

        public override string ToString()
        {
            switch (Type)
            {
                case MarkupValueType.Integer: return IntegerValue.ToString(CultureInfo.InvariantCulture);
                case MarkupValueType.Float: return FloatValue.ToString(CultureInfo.InvariantCulture);
                case MarkupValueType.Bool: return BoolValue ? "true" : "false";
                default: return StringValue;
            }
        }
    }

    public struct MarkupAttribute
    {
        public string Name { get; internal set; }
        public int Position { get; internal set; }
        public int Length { get; internal set; }
        public IReadOnlyDictionary<string, MarkupValue> Properties { get; internal set; }

        internal MarkupAttribute(string name, int position, int length, IReadOnlyDictionary<string, MarkupValue> properties)
        {
            Name = name;
            Position = position;
            Length = length;
            Properties = properties;
        }
    }

    public struct MarkupParseResult
    {
        public string Text;
        public List<MarkupAttribute> Attributes;

        internal MarkupParseResult(string text, List<MarkupAttribute> attributes)
        {
            Text = text;
            Attributes = attributes;
        }

        /// <summary>The text with the attribute's span removed; the other attributes move with their characters.</summary>
        internal MarkupParseResult DeleteRange(MarkupAttribute removed)
        {
            var attributes = new List<MarkupAttribute>();
            int start = removed.Position, end = removed.Position + removed.Length;
            foreach (var a in Attributes)
            {
                if (a.Position == removed.Position && a.Length == removed.Length && a.Name == removed.Name)
                    continue;
                int aStart = a.Position, aEnd = a.Position + a.Length;
                int newStart = aStart <= start ? aStart : Math.Max(start, aStart - removed.Length);
                int newEnd = aEnd <= start ? aEnd : Math.Max(start, aEnd - removed.Length);
                attributes.Add(new MarkupAttribute(a.Name, newStart, newEnd - newStart, a.Properties));
            }
            return new MarkupParseResult(Text.Remove(start, end - start), attributes);
        }

        internal static MarkupParseResult Parse(string input)
        {
            var text = new StringBuilder();
            var attributes = new List<MarkupAttribute>();
            var open = new List<(string name, int position, Dictionary<string, MarkupValue> properties)>();

            for (int i = 0; i < input.Length; i++)
            {
                char c = input[i];
                if (c == '\\' && i + 1 < input.Length && (input[i + 1] == '[' || input[i + 1] == ']' || input[i + 1] == '\\'))
                {
                    text.Append(input[++i]);
                    continue;
                }
                int close = c == '[' ? input.IndexOf(']', i + 1) : -1;
                // A '[' with no later ']' stays in the plain text here; Yarn Spinner's markup
                // parser throws a MarkupParseException for a marker left unterminated at the end
                // of the line.
                if (close < 0)
                {
                    text.Append(c);
                    continue;
                }

                // Every tag is parsed as markup, so [nomarkup] gets no special meaning here,
                // unlike Yarn Spinner, where the text inside it is kept as plain text.
                string tag = input.Substring(i + 1, close - i - 1).Trim();
                i = close;
                if (tag.StartsWith("/"))
                {
                    string name = tag.Substring(1).Trim();
                    // A close marker naming no open attribute matches nothing and is silently
                    // dropped here; Yarn Spinner throws a MarkupParseException for an unexpected
                    // closing marker.
                    for (int k = open.Count - 1; k >= 0; k--)
                    {
                        if (name.Length > 0 && open[k].name != name)
                            continue;
                        attributes.Add(new MarkupAttribute(open[k].name, open[k].position, text.Length - open[k].position, open[k].properties));
                        open.RemoveAt(k);
                        if (name.Length > 0)
                            break;
                    }
                    continue;
                }

                bool selfClosing = tag.EndsWith("/");
                if (selfClosing)
                    tag = tag.Substring(0, tag.Length - 1).Trim();
                var parts = SplitProperties(tag);
                if (parts.Count == 0)
                    continue;
                var properties = new Dictionary<string, MarkupValue>();
                string attributeName = parts[0];
                int eq = attributeName.IndexOf('=');
                if (eq >= 0)
                {
                    // [name=value] is short for a property named like the attribute
                    properties[attributeName.Substring(0, eq)] = MarkupValue.Parse(attributeName.Substring(eq + 1));
                    attributeName = attributeName.Substring(0, eq);
                }
                for (int p = 1; p < parts.Count; p++)
                {
                    int peq = parts[p].IndexOf('=');
                    if (peq > 0)
                        properties[parts[p].Substring(0, peq)] = MarkupValue.Parse(parts[p].Substring(peq + 1));
                }

                if (selfClosing)
                    attributes.Add(new MarkupAttribute(attributeName, text.Length, 0, properties));
                else
                    open.Add((attributeName, text.Length, properties));
            }

            foreach (var o in open)
                attributes.Add(new MarkupAttribute(o.name, o.position, text.Length - o.position, o.properties));
            return new MarkupParseResult(text.ToString(), attributes.OrderBy(a => a.Position).ToList());
        }

        private static List<string> SplitProperties(string tag)
        {
            var parts = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            foreach (char c in tag)
            {
                if (c == '"')
                    quoted = !quoted;
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (current.Length > 0)
                        parts.Add(current.ToString());
                    current.Clear();
                    continue;
                }
                current.Append(c);
            }
            if (current.Length > 0)
                parts.Add(current.ToString());
            return parts;
        }
    }
}
