// Stand-in for TextMesh Pro (TMPro): TMP_Text, the base of the text components. The text is stored;
// the text info lists the characters of the text with the rich-text tags stripped, each visible
// one (not white space) with a quad of four vertices in the mesh info, coloured with the text's
// colour and alpha. Glyphs are laid out on a fixed grid (advance half the point size, line height
// 1.2 times it), since there are no font files; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TMP_VertexDataUpdateFlags
    {
        None = 0,
        Vertices = 1,
        Colors32 = 16,
        All = 255
    }

    public abstract class TMP_Text : Graphic
    {
        [SerializeField] protected string m_text = "";
        [SerializeField] protected float m_fontSize = 36f;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_outlineWidth;

        [NonSerialized] TMP_TextInfo m_textInfo;
        [NonSerialized] bool m_dirty = true;
        [NonSerialized] float m_renderedHeight;

        public virtual string text
        {
            get => m_text;
            set
            {
                if (m_text == value)
                    return;
                m_text = value ?? "";
                m_dirty = true;
            }
        }

        public override Color color
        {
            get => base.color;
            set
            {
                base.color = value;
                m_dirty = true;
            }
        }

        public float alpha
        {
            get => color.a;
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get => m_fontSize;
            set
            {
                m_fontSize = value;
                m_dirty = true;
            }
        }

        /// <summary>
        /// Unlike TMP, which loads the new font and marks the layout dirty, this stub only stores
        /// the asset, and the grid layout never reads it.
        /// </summary>
        public TMP_FontAsset font
        {
            get => m_fontAsset;
            set => m_fontAsset = value;
        }

        /// <summary>
        /// The alignment is only stored here. GenerateTextMesh always lays the text out from the
        /// top-left corner, whereas TMP moves the glyphs to the chosen alignment.
        /// </summary>
        public TextAlignmentOptions alignment
        {
            get => m_textAlignment;
            set => m_textAlignment = value;
        }

        /// <summary>
        /// The width is only stored here. TMP also applies it to the material's outline and marks
        /// the vertices dirty.
        /// </summary>
        public float outlineWidth
        {
            get => m_outlineWidth;
            set => m_outlineWidth = value;
        }

        // The text info is made again when the text has changed since it was last made.
        public TMP_TextInfo textInfo
        {
            // Unlike TMP, whose textInfo is refreshed only when the text is rendered or
            // ForceMeshUpdate runs, reading it here rebuilds a changed text at once.
            get
            {
                if (m_textInfo == null || m_textInfo.owner != this || m_dirty)
                    GenerateTextMesh();
                return m_textInfo;
            }
        }

        public float renderedHeight
        {
            get
            {
                if (m_textInfo == null || m_textInfo.owner != this || m_dirty)
                    GenerateTextMesh();
                return m_renderedHeight;
            }
        }

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        /// The text as shown: the rich-text tags stripped.
        public string GetParsedText()
        {
            var chars = new List<char>();
            foreach (var c in Parse(m_text, m_fontSize))
                chars.Add(c.character);
            return new string(chars.ToArray());
        }

        /// <summary>
        /// Both arguments are ignored and the mesh is always rebuilt. TMP skips an inactive object
        /// unless ignoreActiveState is true.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            GenerateTextMesh();
        }

        /// <summary>
        /// This only copies the arrays into the meshes. TMP also hands the updated meshes to the
        /// canvas renderer to be drawn.
        /// </summary>
        public void UpdateVertexData(TMP_VertexDataUpdateFlags flags)
        {
            if (m_textInfo == null)
                return;
            foreach (var meshInfo in m_textInfo.meshInfo)
            {
                if ((flags & TMP_VertexDataUpdateFlags.Vertices) != 0)
                    meshInfo.mesh.vertices = meshInfo.vertices;
                if ((flags & TMP_VertexDataUpdateFlags.Colors32) != 0)
                    meshInfo.mesh.colors32 = meshInfo.colors32;
            }
        }

        public void UpdateGeometry(Mesh mesh, int index)
        {
            if (m_textInfo != null && index >= 0 && index < m_textInfo.meshInfo.Length)
                m_textInfo.meshInfo[index].mesh = mesh;
        }

        void GenerateTextMesh()
        {
            if (m_textInfo == null || m_textInfo.owner != this)
                m_textInfo = new TMP_TextInfo(this);
            m_dirty = false;

            List<ParsedChar> parsed = Parse(m_text, m_fontSize);
            int count = parsed.Count;
            var characters = new TMP_CharacterInfo[count];
            var vertices = new Vector3[count * 4];
            var colors = new Color32[count * 4];
            Color32 vertexColor = color;

            float x = 0f, lineTop = 0f, lineHeight = 0f;
            float height = 0f;
            for (int i = 0; i < count; i++)
            {
                ParsedChar p = parsed[i];
                lineHeight = Mathf.Max(lineHeight, p.size * 1.2f);
                characters[i] = new TMP_CharacterInfo
                {
                    character = p.character,
                    isVisible = !char.IsWhiteSpace(p.character) && !char.IsControl(p.character),
                    vertexIndex = i * 4,
                    materialReferenceIndex = 0
                };
                float advance = p.size * 0.5f;
                float bottom = lineTop - p.size;
                vertices[i * 4 + 0] = new Vector3(x, bottom, 0f);
                vertices[i * 4 + 1] = new Vector3(x, lineTop, 0f);
                vertices[i * 4 + 2] = new Vector3(x + advance, lineTop, 0f);
                vertices[i * 4 + 3] = new Vector3(x + advance, bottom, 0f);
                for (int v = 0; v < 4; v++)
                    colors[i * 4 + v] = vertexColor;
                height = -lineTop + lineHeight;
                if (p.character == '\n')
                {
                    x = 0f;
                    lineTop -= lineHeight;
                    lineHeight = 0f;
                }
                else
                {
                    x += advance;
                }
            }

            var mesh = m_textInfo.meshInfo.Length > 0 && m_textInfo.meshInfo[0].mesh != null ? m_textInfo.meshInfo[0].mesh : new Mesh();
            mesh.vertices = vertices;
            mesh.colors32 = colors;
            m_textInfo.characterCount = count;
            m_textInfo.characterInfo = characters;
            m_textInfo.meshInfo = new[] { new TMP_MeshInfo { mesh = mesh, vertices = vertices, colors32 = colors } };
            m_renderedHeight = height;
        }

        struct ParsedChar
        {
            public char character;
            public float size;
        }

        static readonly HashSet<string> Tags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "b", "i", "u", "s", "color", "size", "alpha", "align", "allcaps", "uppercase", "lowercase", "smallcaps",
            "cspace", "mspace", "font", "font-weight", "gradient", "indent", "line-height", "line-indent", "link",
            "margin", "margin-left", "margin-right", "mark", "material", "nobr", "noparse", "page", "pos", "rotate",
            "space", "sprite", "strikethrough", "style", "sub", "sup", "underline", "voffset", "width", "br"
        };

        // Splits the text into shown characters: rich-text tags that TMP knows are removed (<br> gives
        // a line break; <size> changes the point size), unknown ones stay as text, and nothing inside
        // <noparse> is read as a tag.
        static List<ParsedChar> Parse(string source, float baseSize)
        {
            var result = new List<ParsedChar>();
            var sizes = new Stack<float>();
            float size = baseSize;
            bool noparse = false;
            source ??= "";
            for (int i = 0; i < source.Length; i++)
            {
                char c = source[i];
                if (c == '<')
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        string tag = source.Substring(i + 1, close - i - 1);
                        if (TryTag(tag, noparse, baseSize, sizes, ref size, ref noparse, out bool lineBreak))
                        {
                            if (lineBreak)
                                result.Add(new ParsedChar { character = '\n', size = size });
                            i = close;
                            continue;
                        }
                    }
                }
                result.Add(new ParsedChar { character = c, size = size });
            }
            return result;
        }

        static bool TryTag(string tag, bool inNoparse, float baseSize, Stack<float> sizes, ref float size, ref bool noparse, out bool lineBreak)
        {
            lineBreak = false;
            if (tag.Length == 0)
                return false;
            bool closing = tag[0] == '/';
            string body = closing ? tag.Substring(1) : tag;
            if (inNoparse)
            {
                if (closing && body.Equals("noparse", StringComparison.OrdinalIgnoreCase))
                {
                    noparse = false;
                    return true;
                }
                return false;
            }
            if (!closing && body.StartsWith("#"))
                return true;
            int end = 0;
            while (end < body.Length && body[end] != '=' && body[end] != ' ')
                end++;
            string name = body.Substring(0, end);
            if (!Tags.Contains(name))
                return false;
            string value = end < body.Length && body[end] == '=' ? body.Substring(end + 1).Trim('"', ' ') : "";
            switch (name.ToLowerInvariant())
            {
                case "noparse":
                    noparse = !closing;
                    break;
                case "br":
                    lineBreak = !closing;
                    break;
                case "size":
                    if (closing)
                    {
                        size = sizes.Count > 0 ? sizes.Pop() : baseSize;
                    }
                    else
                    {
                        sizes.Push(size);
                        size = ParseSize(value, baseSize, size);
                    }
                    break;
            }
            return true;
        }

        static float ParseSize(string value, float baseSize, float current)
        {
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            var number = System.Globalization.NumberStyles.Float;
            if (value.EndsWith("%") && float.TryParse(value.TrimEnd('%'), number, invariant, out float percent))
                return baseSize * percent / 100f;
            if (value.EndsWith("em") && float.TryParse(value.Substring(0, value.Length - 2), number, invariant, out float em))
                return baseSize * em;
            if ((value.StartsWith("+") || value.StartsWith("-")) && float.TryParse(value, number, invariant, out float delta))
                return baseSize + delta;
            if (float.TryParse(value.Replace("px", ""), number, invariant, out float points))
                return points;
            return current;
        }
    }
}
