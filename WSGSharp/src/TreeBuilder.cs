/*
 * Groups member-access expressions by input value and turns them into two node trees, one
 * object-side and one JSON-side. Each input, matched by Equals, gets its own non-generic
 * TreeBuilder that parses expressions into its trees. Every Add clears the cached flags so that
 * ObjNode and JsonNode are rebuilt lazily on their next read. They are rebuilt by merging each
 * input's tree into the first one. The nested overloads graft another builder's trees under the
 * first child of the accessed member.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static WSGSharp.TypeExtensions;

namespace WSGSharp
{
    internal class TreeBuilder<T>:
        ITreeBuilder,
        IExpressionBuilder<T>
    {
        /// <summary>
        /// Entries stay in insertion order; the nested Add overload reads this from another builder
        /// to merge its per-input trees.
        /// </summary>
        public IEnumerable<KeyValuePair<T, TreeBuilder>> Data => m_data;
        /// <summary>
        /// A list searched linearly instead of a dictionary; Add keeps each distinct input to one
        /// entry by comparing with the stored key's Equals.
        /// </summary>
        readonly List<KeyValuePair<T, TreeBuilder>> m_data = new List<KeyValuePair<T, TreeBuilder>>();

        /// <summary>
        /// Passed unchanged to every builder created here, including nested child builders.
        /// </summary>
        readonly Func<MemberInfo, string> GetPrefix;

        public TreeBuilder(
            Func<MemberInfo, string> getPrefix)
        {
            GetPrefix = getPrefix;
        }

        public void Add<TExpr>(
            T input,
            Expression<Func<T, TExpr>> propertyAccessExpression)
        {
            // Without this reset, ObjNode and JsonNode would keep returning trees built before
            // this expression was added.
            m_objNodeGenerated = false;
            m_jsonNodeGenerated = false;
            var treeBuilder = m_data
                .Where(x => x.Key.Equals(input))
                .Select(x => x.Value)
                .FirstOrDefault();
            if (treeBuilder == null)
            {
                treeBuilder = new TreeBuilder(GetPrefix);
                m_data.Add(new KeyValuePair<T, TreeBuilder>(input, treeBuilder));
            }
            treeBuilder.BuildSyntaxTree(propertyAccessExpression);
        }

        public void Add<TExprBld>(
            T input,
            Expression<Func<T, TExprBld>> accessExpression,
            IExpressionBuilder<TExprBld> expressionBuilder)
        {
            m_objNodeGenerated = false;
            m_jsonNodeGenerated = false;
            var treeBuilder = m_data
                .Where(x => x.Key.Equals(input))
                .Select(x => x.Value)
                .FirstOrDefault();
            if (treeBuilder == null)
            {
                treeBuilder = new TreeBuilder(GetPrefix);
                m_data.Add(new KeyValuePair<T, TreeBuilder>(input, treeBuilder));
            }
            // If the nested builder holds no inputs, the loop body never runs, so the member's
            // existing children are kept rather than cleared.
            treeBuilder.BuildSyntaxTree(accessExpression);
            var childsCleared = false;
            // The cast means expressionBuilder must be a TreeBuilder<TExprBld>; any other
            // IExpressionBuilder implementation throws InvalidCastException here.
            foreach (var expressionInput in ((TreeBuilder<TExprBld>)expressionBuilder).Data)
            {
                // The accessed member's children are replaced by the nested builder's tree rather
                // than merged, so they are cleared once before the first nested input and every
                // nested input is then merged in.
                if (!childsCleared)
                {
                    // The null-conditional covers a member node that has no child collection yet.
                    treeBuilder.JsonNode.Childs.First().Value.Childs?.Clear();
                    treeBuilder.ObjNode.Childs.First().Value.Childs?.Clear();
                    childsCleared = true;
                }
                treeBuilder.JsonNode.Childs.First().Value.MergeChilds(expressionInput.Value.JsonNode);
                treeBuilder.ObjNode.Childs.First().Value.MergeChilds(expressionInput.Value.ObjNode);
            }
        }

        /// <summary>
        /// Builds a one-input child builder from childInputExpression, then grafts it under the
        /// member that childAccessExpression selects on parentInput.
        /// </summary>
        public void Add<TChld, TIn>(
            T parentInput,
            TChld childInput,
            Expression<Func<T, TChld>> childAccessExpression,
            Expression<Func<TChld, TIn>> childInputExpression)
        {
            var childBuilder = new TreeBuilder<TChld>(GetPrefix);
            childBuilder.Add(childInput, childInputExpression);
            Add(parentInput, childAccessExpression, childBuilder);
        }

        private bool m_objNodeGenerated = false;
        private Node m_objNode;
        public Node ObjNode
        {
            get
            {
                // Computed at most once until the next Add resets the flag.
                if (!m_objNodeGenerated)
                    m_objNode = GenerateObjNode();
                return m_objNode;
            }
        }

        Node GenerateObjNode()
        {
            m_objNodeGenerated = true;
            // With no inputs added, the loop never runs and null is returned.
            Node rootNode = null;
            foreach (var node in m_data.Select(x => x.Value.ObjNode))
            {
                if (rootNode == null)
                {
                    rootNode = node;
                }
                else
                {
                    // Later inputs' children are merged into the first input's node, so one tree
                    // describes every input.
                    rootNode.MergeChilds(node);
                }
            }

            return rootNode;
        }

        private bool m_jsonNodeGenerated = false;
        private Node m_jsonNode;
        public Node JsonNode
        {
            get
            {
                if (!m_jsonNodeGenerated)
                    m_jsonNode = GenerateJsonNode();
                return m_jsonNode;
            }
        }

        /// <summary>
        /// Same merge as GenerateObjNode, applied to each input's JSON-side tree.
        /// </summary>
        Node GenerateJsonNode()
        {
            m_jsonNodeGenerated = true;
            Node rootNode = null;
            foreach (var node in m_data.Select(x => x.Value.JsonNode))
            {
                if (rootNode == null)
                {
                    rootNode = node;
                }
                else
                {
                    rootNode.MergeChilds(node);
                }
            }

            return rootNode;
        }
    }
}
