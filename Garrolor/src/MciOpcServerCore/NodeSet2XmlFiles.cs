/*
 * Reads OPC UA NodeSet2 XML files, imports their nodes with the UANodeSet exporter, and hands each
 * node to a callback. NodeSetFilePaths, Context and AddPredefinedNode must be set before
 * LoadNodesFromXml runs. The method reports progress and failures on the console and never throws
 * to its caller.
 */
using Garrolor.MciOpcServerCore.ExtensionMethods;
using Opc.Ua;
using Opc.Ua.Export;
using System;
using System.Collections.Generic;
using System.IO;

namespace MciOpcServerCore
{
    public class NodeSet2XmlFiles
    {
        /// <summary>
        /// Files are read in list order; a path that does not exist is logged and skipped.
        /// </summary>
        public List<string> NodeSetFilePaths { get; set; }
        public IDictionary<NodeId, IList<IReference>> ExternalReferences { get; set; }
        /// <summary>
        /// Receives each imported node in turn; where the node is stored is up to the caller.
        /// </summary>
        public Action<NodeState> AddPredefinedNode { get; set; }
        /// <summary>
        /// Used both to import the file and to resolve reference targets against its NamespaceUris.
        /// </summary>
        public SystemContext Context { get; set; }

        public void LoadNodesFromXml()
        {
            // One try covers the whole loop. A bad file or a failing callback therefore stops
            // every later file, and only the exception message is printed.
            try
            {
                foreach (var nodeSetFilePath in NodeSetFilePaths)
                {
                    Console.WriteLine("Attempting to import file: " + nodeSetFilePath);

                    if (File.Exists(nodeSetFilePath))
                    {
                        Console.WriteLine("File " + nodeSetFilePath + " exists");

                        using (var stream = new FileStream(nodeSetFilePath, FileMode.Open, FileAccess.Read))
                        {
                            var predefinedNodes = new NodeStateCollection();
                            // The stream stays open only while this file is read, imported and its
                            // nodes handed over.
                            UANodeSet nodeSet = UANodeSet.Read(stream);
                            nodeSet.Import(Context, predefinedNodes);

                            Console.WriteLine(nodeSetFilePath + " loaded successfully.");

                            foreach (var node in predefinedNodes)
                            {
                                var references = new List<IReference>();
                                node.GetReferences(Context, references);

                                // This loop looks for the target of the node's first forward
                                // Organizes reference that resolves to a NodeId. A target that
                                // cannot be resolved is logged and the search goes on.
                                NodeId organizesParentNodeId = null;
                                bool isInverse = false;

                                foreach (var reference in references)
                                {
                                    if (reference == null) continue;

                                    isInverse = reference.IsInverse;

                                    if (!isInverse && reference.ReferenceTypeId == ReferenceTypeIds.Organizes)
                                    {
                                        // ToNodeId gives null when the target's namespace URI is
                                        // not in Context.NamespaceUris.
                                        organizesParentNodeId = ExpandedNodeId.ToNodeId(reference.TargetId, Context.NamespaceUris);

                                        if (organizesParentNodeId == null)
                                        {
                                            Console.WriteLine($"Unable to resolve TargetId {reference.TargetId} to a NodeId.");
                                            continue;
                                        }
                                        else
                                        {
                                            break;
                                        }
                                    }
                                }

                                // Every imported node is passed on, whether or not a parent was
                                // found.
                                AddPredefinedNode(node);

                                Console.WriteLine($"Added node: {node.DisplayName}, NodeId: {node.NodeId}, NamespaceIndex: {node.NodeId.NamespaceIndex}");
                            }
                        }

                        Console.WriteLine(nodeSetFilePath + " successfully added");
                    }
                    else
                    {
                        Console.WriteLine(nodeSetFilePath + " file not found.");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Error loading nodeset files: " + e.Message);
            }
        }
    }
}
