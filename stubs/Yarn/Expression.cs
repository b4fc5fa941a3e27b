// Stand-in for the Yarn Spinner virtual machine: evaluates the expressions of <<set>>, <<if>>,
// option conditions and {interpolations}. Values are float (every number), string or bool; an unset
// variable is null and acts as 0, "" or false beside another value.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Yarn.Unity
{
    internal class Expression
    {
        private readonly List<string> tokens;
        private readonly Func<string, object> getVariable;
        private int pos;

        private Expression(string text, Func<string, object> getVariable)
        {
            tokens = Tokenize(text);
            this.getVariable = getVariable;
        }

        public static object Evaluate(string text, Func<string, object> getVariable)
        {
            var expression = new Expression(text, getVariable);
            object value = expression.Or();
            // An expression that does not parse throws FormatException here, at evaluation time,
            // whereas Yarn Spinner reports syntax errors when the script is compiled.
            if (expression.pos < expression.tokens.Count)
                throw new FormatException($"Unexpected '{expression.tokens[expression.pos]}' in expression '{text}'");
            return value;
        }

        public static bool IsTrue(object value)
        {
            switch (value)
            {
                case bool b: return b;
                case float f: return f != 0;
                case string s: return s.Length > 0;
                default: return false;
            }
        }

        public static string Format(object value)
        {
            switch (value)
            {
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case bool b: return b ? "true" : "false";
                default: return value as string ?? "";
            }
        }

        private static List<string> Tokenize(string text)
        {
            var result = new List<string>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (c == '"')
                {
                    var s = new StringBuilder("\"");
                    i++;
                    while (i < text.Length && text[i] != '"')
                    {
                        if (text[i] == '\\' && i + 1 < text.Length)
                            i++;
                        s.Append(text[i++]);
                    }
                    i++;
                    result.Add(s.ToString());
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < text.Length && char.IsDigit(text[i + 1])))
                {
                    int start = i;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                        i++;
                    result.Add(text.Substring(start, i - start));
                }
                else if (char.IsLetter(c) || c == '$' || c == '_')
                {
                    int start = i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '.'))
                        i++;
                    result.Add(text.Substring(start, i - start));
                }
                else
                {
                    string two = i + 1 < text.Length ? text.Substring(i, 2) : "";
                    if (two == "==" || two == "!=" || two == "<=" || two == ">=" || two == "&&" || two == "||")
                    {
                        result.Add(two);
                        i += 2;
                    }
                    else
                    {
                        result.Add(c.ToString());
                        i++;
                    }
                }
            }
            return result;
        }

        private bool Accept(params string[] options)
        {
            if (pos < tokens.Count && Array.IndexOf(options, tokens[pos]) >= 0)
            {
                pos++;
                return true;
            }
            return false;
        }

        private string Peek => pos < tokens.Count ? tokens[pos] : null;

        private object Or()
        {
            object left = Xor();
            while (Accept("||", "or"))
            {
                object right = Xor();
                left = IsTrue(left) || IsTrue(right);
            }
            return left;
        }

        private object Xor()
        {
            object left = And();
            while (Accept("^", "xor"))
            {
                object right = And();
                left = IsTrue(left) ^ IsTrue(right);
            }
            return left;
        }

        private object And()
        {
            object left = Equality();
            while (Accept("&&", "and"))
            {
                object right = Equality();
                left = IsTrue(left) && IsTrue(right);
            }
            return left;
        }

        private object Equality()
        {
            object left = Comparison();
            while (true)
            {
                // Operands of different types are coerced and compared here, e.g. "1" == 1
                // compares the formatted texts and is true; Yarn Spinner's compiler type-checks
                // expressions and rejects comparing values of different types.
                if (Accept("==", "is", "eq"))
                    left = AreEqual(left, Comparison());
                else if (Accept("!=", "neq"))
                    left = !AreEqual(left, Comparison());
                else
                    return left;
            }
        }

        private object Comparison()
        {
            object left = Additive();
            while (true)
            {
                string op = Peek;
                if (!Accept("<", ">", "<=", ">=", "lt", "gt", "lte", "gte"))
                    return left;
                float a = ToNumber(left), b = ToNumber(Additive());
                switch (op)
                {
                    case "<": case "lt": left = a < b; break;
                    case ">": case "gt": left = a > b; break;
                    case "<=": case "lte": left = a <= b; break;
                    default: left = a >= b; break;
                }
            }
        }

        private object Additive()
        {
            object left = Multiplicative();
            while (true)
            {
                if (Accept("+"))
                {
                    object right = Multiplicative();
                    // A string on either side turns + into concatenation, e.g. "a" + 1 gives "a1",
                    // and other mixes are coerced to numbers; Yarn Spinner's type checker rejects
                    // such mixed-type arithmetic at compile time instead.
                    left = left is string || right is string ? Format(left) + Format(right) : (object)(ToNumber(left) + ToNumber(right));
                }
                else if (Accept("-"))
                    left = ToNumber(left) - ToNumber(Multiplicative());
                else
                    return left;
            }
        }

        private object Multiplicative()
        {
            object left = Unary();
            while (true)
            {
                if (Accept("*"))
                    left = ToNumber(left) * ToNumber(Unary());
                else if (Accept("/"))
                    left = ToNumber(left) / ToNumber(Unary());
                else if (Accept("%"))
                    left = ToNumber(left) % ToNumber(Unary());
                else
                    return left;
            }
        }

        private object Unary()
        {
            if (Accept("!", "not"))
                return !IsTrue(Unary());
            if (Accept("-"))
                return -ToNumber(Unary());
            return Primary();
        }

        private object Primary()
        {
            string token = Peek;
            if (token == null)
                throw new FormatException("Expression ends too early");
            pos++;
            if (token == "(")
            {
                object value = Or();
                if (!Accept(")"))
                    throw new FormatException("Missing ')'");
                return value;
            }
            if (token.StartsWith("\""))
                return token.Substring(1);
            if (token == "true")
                return true;
            if (token == "false")
                return false;
            if (token.StartsWith("$"))
                return getVariable(token);
            if (float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out float number))
                return number;
            throw new FormatException($"Unknown '{token}' in expression");
        }

        private static float ToNumber(object value)
        {
            switch (value)
            {
                case float f: return f;
                case bool b: return b ? 1 : 0;
                case string s: return float.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed) ? parsed : 0;
                default: return 0;
            }
        }

        private static bool AreEqual(object a, object b)
        {
            if (a == null && b == null)
                return true;
            if (a is string || b is string)
                return Format(a) == Format(b);
            if (a is bool || b is bool)
                return IsTrue(a) == IsTrue(b);
            return ToNumber(a) == ToNumber(b);
        }
    }
}
