// Stand-in for the Yarn Spinner compiler: reads .yarn text (title: header, ---, body, ===) into
// nodes of statements: lines, -> options with indented bodies, <<if>>/<<elseif>>/<<else>>/<<endif>>,
// <<set>>, <<declare>>, <<jump>>, <<stop>> and other <<commands>>.
using System.Collections.Generic;
using UnityEngine;

namespace Yarn.Unity
{
    internal enum StatementKind
    {
        Line,
        Options,
        Set,
        Declare,
        If,
        Jump,
        Stop,
        Command,
    }

    internal class Branch
    {
        public string text;
        public string condition;
        public List<Statement> body;
    }

    internal class Statement
    {
        public StatementKind kind;
        public string text;
        public string variable;
        public string expression;
        public List<Branch> branches = new List<Branch>();
    }

    internal class Node
    {
        public string title;
        public List<Statement> body;
    }

    internal static class YarnParser
    {
        private struct SourceLine
        {
            public int indent;
            public string text;
        }

        /// <summary>
        /// Reads the .yarn text at runtime whenever it is asked to, whereas Yarn Spinner compiles
        /// scripts into a bytecode program ahead of play.
        /// </summary>
        public static List<Node> ParseNodes(string source, string fileName)
        {
            var result = new List<Node>();
            string[] lines = source.Replace("\r\n", "\n").Split('\n');
            int i = 0;
            while (i < lines.Length)
            {
                string title = null;
                while (i < lines.Length && lines[i].Trim() != "---")
                {
                    string header = lines[i].Trim();
                    if (header.StartsWith("title:"))
                        title = header.Substring("title:".Length).Trim();
                    i++;
                }
                if (i >= lines.Length)
                    break;
                i++;

                var body = new List<SourceLine>();
                while (i < lines.Length && lines[i].Trim() != "===")
                {
                    string raw = lines[i++];
                    string text = raw.Trim();
                    if (text.Length == 0 || text.StartsWith("//"))
                        continue;
                    body.Add(new SourceLine { indent = Indent(raw), text = text });
                }
                i++;

                if (title == null)
                {
                    // A node without a title is only logged and skipped, and the remaining nodes
                    // still load, whereas Yarn Spinner reports a missing title as a compile error.
                    Debug.LogError($"{fileName}: a node has no title");
                    continue;
                }
                int pos = 0;
                var node = new Node { title = title, body = ParseBlock(body, ref pos, 0) };
                if (pos < body.Count)
                    Debug.LogError($"{fileName}, node {title}: unexpected '{body[pos].text}'");
                result.Add(node);
            }
            return result;
        }

        private static int Indent(string raw)
        {
            int indent = 0;
            foreach (char c in raw)
            {
                if (c == ' ')
                    indent++;
                else if (c == '\t')
                    indent += 4;
                else
                    break;
            }
            return indent;
        }

        private static bool IsCommand(string text, string keyword)
        {
            if (!text.StartsWith("<<" + keyword))
                return false;
            int next = 2 + keyword.Length;
            return next < text.Length && (char.IsWhiteSpace(text[next]) || text[next] == '>');
        }

        private static string CommandBody(string text)
        {
            int end = text.LastIndexOf(">>");
            return text.Substring(2, (end > 2 ? end : text.Length) - 2).Trim();
        }

        /// <summary>Drops trailing #hashtags (line ids and metadata).</summary>
        private static string StripTags(string text)
        {
            while (true)
            {
                int hash = text.LastIndexOf('#');
                if (hash < 0 || (hash > 0 && !char.IsWhiteSpace(text[hash - 1])) || text.IndexOf(' ', hash) >= 0)
                    return text;
                text = text.Substring(0, hash).TrimEnd();
            }
        }

        private static List<Statement> ParseBlock(List<SourceLine> lines, ref int pos, int minIndent)
        {
            var statements = new List<Statement>();
            while (pos < lines.Count)
            {
                SourceLine line = lines[pos];
                string text = line.text;
                if (line.indent < minIndent || IsCommand(text, "elseif") || IsCommand(text, "else") || IsCommand(text, "endif"))
                    break;

                if (text.StartsWith("->"))
                {
                    statements.Add(ParseOptions(lines, ref pos, line.indent));
                }
                else if (IsCommand(text, "if"))
                {
                    statements.Add(ParseIf(lines, ref pos, minIndent));
                }
                else
                {
                    pos++;
                    if (text.StartsWith("<<"))
                        statements.Add(ParseCommand(CommandBody(text)));
                    else
                        statements.Add(new Statement { kind = StatementKind.Line, text = StripTags(text) });
                }
            }
            return statements;
        }

        private static Statement ParseOptions(List<SourceLine> lines, ref int pos, int indent)
        {
            var statement = new Statement { kind = StatementKind.Options };
            while (pos < lines.Count && lines[pos].indent == indent && lines[pos].text.StartsWith("->"))
            {
                string text = StripTags(lines[pos].text.Substring(2).Trim());
                pos++;
                string condition = null;
                int conditionStart = text.LastIndexOf("<<if ");
                if (conditionStart >= 0 && text.EndsWith(">>"))
                {
                    condition = CommandBody(text.Substring(conditionStart)).Substring(2).Trim();
                    text = text.Substring(0, conditionStart).Trim();
                }
                var body = ParseBlock(lines, ref pos, indent + 1);
                statement.branches.Add(new Branch { text = text, condition = condition, body = body });
            }
            return statement;
        }

        private static Statement ParseIf(List<SourceLine> lines, ref int pos, int minIndent)
        {
            var statement = new Statement { kind = StatementKind.If };
            string condition = CommandBody(lines[pos].text).Substring(2).Trim();
            pos++;
            while (true)
            {
                var body = ParseBlock(lines, ref pos, minIndent);
                statement.branches.Add(new Branch { condition = condition, body = body });
                string text = pos < lines.Count ? lines[pos].text : "";
                if (IsCommand(text, "elseif"))
                    condition = CommandBody(text).Substring("elseif".Length).Trim();
                else if (IsCommand(text, "else"))
                    condition = null;
                else if (IsCommand(text, "endif"))
                {
                    pos++;
                    break;
                }
                else
                {
                    // An <<if>> left open is only logged here, and the branches parsed so far are
                    // kept, whereas Yarn Spinner refuses to compile it.
                    Debug.LogError("<<if>> without <<endif>>");
                    break;
                }
                pos++;
            }
            return statement;
        }

        private static Statement ParseCommand(string body)
        {
            string[] words = body.Split((char[])null, 2, System.StringSplitOptions.RemoveEmptyEntries);
            string keyword = words.Length > 0 ? words[0] : "";
            string rest = words.Length > 1 ? words[1].Trim() : "";
            switch (keyword)
            {
                case "set":
                case "declare":
                    {
                        int nameEnd = 0;
                        while (nameEnd < rest.Length && !char.IsWhiteSpace(rest[nameEnd]) && rest[nameEnd] != '=')
                            nameEnd++;
                        string expression = rest.Substring(nameEnd).Trim();
                        if (expression.StartsWith("to ") || expression.StartsWith("to\t"))
                            expression = expression.Substring(2);
                        else if (expression.StartsWith("="))
                            expression = expression.Substring(1);
                        // <<declare $x = 0 as Number>> gives the type explicitly
                        int asType = expression.LastIndexOf(" as ");
                        if (keyword == "declare" && asType >= 0)
                            expression = expression.Substring(0, asType);
                        return new Statement
                        {
                            kind = keyword == "set" ? StatementKind.Set : StatementKind.Declare,
                            variable = rest.Substring(0, nameEnd),
                            expression = expression.Trim(),
                        };
                    }
                case "jump":
                    return new Statement { kind = StatementKind.Jump, text = rest };
                case "stop":
                    return new Statement { kind = StatementKind.Stop };
                default:
                    return new Statement { kind = StatementKind.Command, text = body };
            }
        }
    }
}
