// Stand-in for Yarn Spinner's Unity integration: the project a DialogueRunner plays, here the
// .yarn source texts themselves (TextAssets, e.g. from Resources.Load<TextAsset>), parsed into
// nodes on first use.
using System.Collections.Generic;
using UnityEngine;

namespace Yarn.Unity
{
    public class YarnProject : ScriptableObject
    {
        public TextAsset[] sourceScripts = new TextAsset[0];

        private Dictionary<string, Node> nodes;
        private Dictionary<string, object> declarations;

        internal Dictionary<string, Node> Nodes
        {
            get
            {
                if (nodes == null)
                    Compile();
                return nodes;
            }
        }

        /// <summary>Initial values from &lt;&lt;declare $name = value&gt;&gt;, used while storage lacks the variable.</summary>
        internal Dictionary<string, object> Declarations
        {
            get
            {
                if (declarations == null)
                    Compile();
                return declarations;
            }
        }

        private void Compile()
        {
            nodes = new Dictionary<string, Node>();
            declarations = new Dictionary<string, object>();
            foreach (var script in sourceScripts)
            {
                if (script == null)
                    continue;
                foreach (var node in YarnParser.ParseNodes(script.text, script.name))
                {
                    // A repeated title is only logged, and the later node replaces the earlier
                    // one, whereas the Yarn Spinner compiler rejects duplicate node names.
                    if (nodes.ContainsKey(node.title))
                        Debug.LogError($"Duplicate node title '{node.title}' in {script.name}");
                    nodes[node.title] = node;
                    CollectDeclarations(node.body);
                }
            }
        }

        private void CollectDeclarations(List<Statement> statements)
        {
            foreach (var statement in statements)
            {
                if (statement.kind == StatementKind.Declare)
                    declarations[statement.variable] = Expression.Evaluate(statement.expression, _ => null);
                foreach (var branch in statement.branches)
                    CollectDeclarations(branch.body);
            }
        }
    }
}
