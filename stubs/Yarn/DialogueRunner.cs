// Stand-in for Yarn Spinner's Unity integration: runs a node of the YarnProject, handing lines and
// options to the dialogue views at once, keeping variables in the VariableStorageBehaviour and
// dispatching <<commands>> to the handlers added with AddCommandHandler or, else, to the static methods
// marked [YarnCommand] (arguments converted to the handler's parameter types). A line moves on when a view calls ReadyForNextLine and every view has
// dismissed it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.Events;

namespace Yarn.Unity
{
    public class DialogueRunner : MonoBehaviour
    {
        public YarnProject yarnProject;
        public VariableStorageBehaviour variableStorage;
        public DialogueViewBase[] dialogueViews = new DialogueViewBase[0];
        public UnityEvent onDialogueComplete = new UnityEvent();

        public bool IsDialogueRunning { get; private set; }

        private class Frame
        {
            public List<Statement> body;
            public int index;
        }

        private readonly Dictionary<string, (int argumentCount, Func<string[], Action> bind)> commandHandlers = new Dictionary<string, (int, Func<string[], Action>)>();
        private static Dictionary<string, MethodInfo> staticCommands;
        private readonly Stack<Frame> frames = new Stack<Frame>();
        private bool executing;
        private bool waiting;

        // The line or options now with the views; callbacks of earlier ones are ignored by token.
        private int token;
        private LocalizedLine currentLine;
        private readonly HashSet<DialogueViewBase> presenting = new HashSet<DialogueViewBase>();
        private bool lineFinished;
        private bool dismissing;
        private List<Branch> optionBranches;

        private IEnumerable<DialogueViewBase> Views => dialogueViews.Where(v => v != null);

        public bool NodeExists(string nodeName)
        {
            return yarnProject != null && nodeName != null && yarnProject.Nodes.ContainsKey(nodeName);
        }

        public void StartDialogue(string startNode)
        {
            if (IsDialogueRunning)
            {
                Debug.LogError($"Can't start dialogue at '{startNode}': a dialogue is already running");
                return;
            }
            if (!NodeExists(startNode))
            {
                Debug.LogError($"Can't start dialogue: no node named '{startNode}'");
                return;
            }

            IsDialogueRunning = true;
            waiting = false;
            frames.Clear();
            foreach (var view in Views.ToList())
            {
                view.onReadyForNextLine = OnViewReadyForNextLine;
                view.DialogueStarted();
            }
            Jump(startNode);
            Run();
        }

        public void Stop()
        {
            if (IsDialogueRunning)
                Complete();
        }

        public void AddCommandHandler(string commandName, Action handler)
        {
            Register(commandName, 0, args => handler);
        }

        public void AddCommandHandler<T1>(string commandName, Action<T1> handler)
        {
            Register(commandName, 1, args =>
            {
                T1 a1 = (T1)Convert(args[0], typeof(T1));
                return () => handler(a1);
            });
        }

        public void AddCommandHandler<T1, T2>(string commandName, Action<T1, T2> handler)
        {
            Register(commandName, 2, args =>
            {
                T1 a1 = (T1)Convert(args[0], typeof(T1));
                T2 a2 = (T2)Convert(args[1], typeof(T2));
                return () => handler(a1, a2);
            });
        }

        private void Register(string commandName, int argumentCount, Func<string[], Action> bind)
        {
            if (commandHandlers.ContainsKey(commandName))
            {
                Debug.LogError($"A command handler for '{commandName}' is already added");
                return;
            }
            commandHandlers[commandName] = (argumentCount, bind);
        }

        private static object Convert(string argument, System.Type type)
        {
            if (type == typeof(string))
                return argument;
            if (type == typeof(bool))
                return bool.Parse(argument);
            if (type.IsEnum)
                return Enum.Parse(type, argument, true);
            return System.Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
        }

        /// <summary>A static method marked [YarnCommand(name)] in an assembly that uses Yarn, as a handler.</summary>
        private static bool TryStaticCommand(string name, out (int argumentCount, Func<string[], Action> bind) handler)
        {
            // Only static methods are found here, whereas Yarn Spinner also runs [YarnCommand]
            // instance methods on the game object named by the command's first argument.
            string yarn = typeof(YarnCommandAttribute).Assembly.GetName().Name;
            staticCommands ??= AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => a.GetReferencedAssemblies().Any(r => r.Name == yarn))
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(YarnCommandAttribute)))
                .ToDictionary(m => m.GetCustomAttribute<YarnCommandAttribute>().Name);
            handler = default;
            if (!staticCommands.TryGetValue(name, out MethodInfo method))
                return false;
            ParameterInfo[] parameters = method.GetParameters();
            handler = (parameters.Length, args =>
            {
                object[] values = parameters.Select((p, i) => Convert(args[i], p.ParameterType)).ToArray();
                return () => method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, values, null);
            });
            return true;
        }

        private void Run()
        {
            if (executing)
                return;
            executing = true;
            try
            {
                while (IsDialogueRunning && !waiting)
                    Step();
            }
            finally
            {
                executing = false;
            }
        }

        private void Step()
        {
            if (frames.Count == 0)
            {
                Complete();
                return;
            }
            Frame frame = frames.Peek();
            if (frame.index >= frame.body.Count)
            {
                frames.Pop();
                return;
            }

            Statement statement = frame.body[frame.index++];
            switch (statement.kind)
            {
                case StatementKind.Line:
                    RunLine(LocalizedLine.FromText(Interpolate(statement.text)));
                    break;
                case StatementKind.Options:
                    RunOptions(statement.branches);
                    break;
                case StatementKind.Set:
                    SetVariable(statement.variable, Expression.Evaluate(statement.expression, GetVariable));
                    break;
                case StatementKind.If:
                    foreach (var branch in statement.branches)
                    {
                        if (branch.condition == null || Expression.IsTrue(Expression.Evaluate(branch.condition, GetVariable)))
                        {
                            frames.Push(new Frame { body = branch.body });
                            break;
                        }
                    }
                    break;
                case StatementKind.Jump:
                    frames.Clear();
                    Jump(Interpolate(statement.text));
                    break;
                case StatementKind.Stop:
                    Complete();
                    break;
                case StatementKind.Command:
                    RunCommand(Interpolate(statement.text));
                    break;
            }
        }

        private void Jump(string nodeName)
        {
            if (!NodeExists(nodeName))
            {
                Debug.LogError($"Can't jump: no node named '{nodeName}'");
                Complete();
                return;
            }
            frames.Push(new Frame { body = yarnProject.Nodes[nodeName].body });
        }

        private void Complete()
        {
            IsDialogueRunning = false;
            frames.Clear();
            waiting = false;
            token++;
            currentLine = null;
            optionBranches = null;
            foreach (var view in Views.ToList())
            {
                view.DialogueComplete();
                view.onReadyForNextLine = null;
            }
            onDialogueComplete.Invoke();
        }

        private void RunLine(LocalizedLine line)
        {
            var views = Views.ToList();
            if (views.Count == 0)
                return;
            int lineToken = ++token;
            currentLine = line;
            lineFinished = false;
            dismissing = false;
            waiting = true;
            presenting.Clear();
            presenting.UnionWith(views);
            foreach (var view in views)
            {
                if (lineToken != token)
                    break;
                view.RunLine(line, () => OnViewFinishedLine(view, lineToken));
            }
        }

        private void OnViewFinishedLine(DialogueViewBase view, int lineToken)
        {
            if (lineToken != token || lineFinished)
                return;
            presenting.Remove(view);
            if (presenting.Count == 0)
                SetLineFinished();
        }

        private void SetLineFinished()
        {
            lineFinished = true;
            foreach (var view in Views.ToList())
                view.OnLineStatusChanged(currentLine);
        }

        private void OnViewReadyForNextLine()
        {
            if (currentLine == null || dismissing)
                return;
            int lineToken = token;
            if (!lineFinished)
            {
                foreach (var view in presenting.ToList())
                    view.InterruptLine(currentLine, () => OnViewFinishedLine(view, lineToken));
                if (lineToken != token)
                    return;
                if (!lineFinished)
                    SetLineFinished();
            }

            dismissing = true;
            var views = Views.ToList();
            int left = views.Count;
            foreach (var view in views)
            {
                view.DismissLine(() =>
                {
                    if (lineToken != token || --left > 0)
                        return;
                    currentLine = null;
                    waiting = false;
                    Run();
                });
            }
        }

        private void RunOptions(List<Branch> branches)
        {
            // Options whose condition is false are dropped here, so views never see them, and each
            // DialogueOptionID counts only the available options; Yarn Spinner passes unavailable
            // options too, marked through IsAvailable, and numbers every option.
            var available = branches.Where(b => b.condition == null || Expression.IsTrue(Expression.Evaluate(b.condition, GetVariable))).ToList();
            if (available.Count == 0)
                return;
            var options = available.Select((b, i) => new DialogueOption { DialogueOptionID = i, Line = LocalizedLine.FromText(Interpolate(b.text)) }).ToArray();

            int optionsToken = ++token;
            optionBranches = available;
            waiting = true;
            foreach (var view in Views.ToList())
            {
                if (optionsToken != token)
                    break;
                view.RunOptions(options, id => OnOptionSelected(id, optionsToken));
            }
        }

        private void OnOptionSelected(int optionID, int optionsToken)
        {
            if (optionsToken != token)
                return;
            token++;
            frames.Push(new Frame { body = optionBranches[optionID].body });
            optionBranches = null;
            waiting = false;
            Run();
        }

        private void RunCommand(string text)
        {
            var words = SplitArguments(text);
            if (words.Count == 0)
                return;
            // No handler is registered in advance, so a <<wait>> command only logs this warning
            // here, whereas Yarn Spinner's runner has a built-in wait that pauses the dialogue for
            // the given seconds.
            if (!commandHandlers.TryGetValue(words[0], out var handler) && !TryStaticCommand(words[0], out handler))
            {
                Debug.LogWarning($"No command handler for <<{text}>>");
                return;
            }
            if (words.Count - 1 != handler.argumentCount)
            {
                Debug.LogError($"<<{words[0]}>> takes {handler.argumentCount} argument(s), <<{text}>> has {words.Count - 1}");
                return;
            }
            Action call;
            try
            {
                call = handler.bind(words.Skip(1).ToArray());
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                Debug.LogError($"Can't read the arguments of <<{text}>>: {e.Message}");
                return;
            }
            call();
        }

        private static List<string> SplitArguments(string text)
        {
            var words = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, inWord = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                    inWord = true;
                    continue;
                }
                if (char.IsWhiteSpace(c) && !quoted)
                {
                    if (inWord)
                        words.Add(current.ToString());
                    current.Clear();
                    inWord = false;
                    continue;
                }
                current.Append(c);
                inWord = true;
            }
            if (inWord)
                words.Add(current.ToString());
            return words;
        }

        /// <summary>Replaces each {expression} with its value; \{ and \} stay as braces.</summary>
        private string Interpolate(string text)
        {
            if (text.IndexOf('{') < 0 && text.IndexOf('}') < 0)
                return text;
            var result = new StringBuilder();
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length && (text[i + 1] == '{' || text[i + 1] == '}'))
                {
                    result.Append(text[++i]);
                    continue;
                }
                int close = c == '{' ? text.IndexOf('}', i + 1) : -1;
                if (close < 0)
                {
                    result.Append(c);
                    continue;
                }
                result.Append(Expression.Format(Expression.Evaluate(text.Substring(i + 1, close - i - 1), GetVariable)));
                i = close;
            }
            return result.ToString();
        }

        private object GetVariable(string name)
        {
            if (variableStorage != null && variableStorage.TryGetValue(name, out object value))
                return value;
            if (yarnProject.Declarations.TryGetValue(name, out object initial))
                return initial;
            Debug.LogWarning($"Dialogue variable {name} has no value");
            return null;
        }

        private void SetVariable(string name, object value)
        {
            // Without storage, setting a variable here only logs an error, whereas Yarn Spinner's
            // runner adds an in-memory variable storage when none is assigned.
            if (variableStorage == null)
            {
                Debug.LogError($"Can't set {name}: the dialogue runner has no variable storage");
                return;
            }
            switch (value)
            {
                case float f:
                    variableStorage.SetValue(name, f);
                    break;
                case bool b:
                    variableStorage.SetValue(name, b);
                    break;
                case string s:
                    variableStorage.SetValue(name, s);
                    break;
                default:
                    Debug.LogError($"Can't set {name} to a value that has none");
                    break;
            }
        }
    }
}
