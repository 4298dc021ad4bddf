/*
 * Labels connected regions of true samples in a three-dimensional boolean block and returns an
 * integer block of region labels, using a union-find forest. The constructor picks a neighbor rule
 * from the connection type. Apply then scans the samples in time, row, column order. Each
 * foreground sample gets either a fresh labeled Node or its lowest-labeled neighbor's Node, and
 * the neighbors' sets are merged with Union. A second scan writes each foreground sample's root
 * label through Find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Branelor.DataStream;

namespace ZenviLia.BlockAggregation
{
    public class ConnectedComponents : Aggregation<DataBlock<bool>, DataBlock<int>>
    {
        public enum ConnectionType { Space, Time, SpaceTime }

        /// <summary>
        /// Returns the flat indexes of a sample's neighbors, reading dims as {time, col, row}
        /// sizes; every neighbor returned comes earlier in Apply's scan order, so its label is
        /// already set.
        /// </summary>
        private delegate List<int> NeighborIndexesFunc(int i0, int i1, int i2, int[] dims);
        private readonly NeighborIndexesFunc _getNeighborIndexes;

        public ConnectedComponents(ConnectionType connection)
        {
            switch (connection)
            {
                case ConnectionType.Space:
                    // Links a sample to its left (col - 1) and previous-row (row - 1) neighbors in
                    // the same frame, leaving out any that fall past the frame edge.
                    _getNeighborIndexes = (time, col, row, dims) =>
                    {
                        var neighbors = new List<int>();
                        if (col > 0)
                        {
                            neighbors.Add(dims[2] * (dims[1] * time + (col - 1)) + row);
                        }

                        if (row > 0)
                        {
                            neighbors.Add(dims[2] * (dims[1] * time + col) + (row - 1));
                        }

                        return neighbors;
                    };
                    break;
                case ConnectionType.Time:
                    // Links a sample only to the same position in the previous frame; at time 0
                    // the list is empty.
                    _getNeighborIndexes = (time, col, row, dims) =>
                    {
                        var neighbors = new List<int>();
                        if (time > 0)
                        {
                            neighbors.Add(dims[2] * (dims[1] * (time - 1) + col) + row);
                        }

                        return neighbors;
                    };
                    break;
                case ConnectionType.SpaceTime:
                    // Combines the Space and Time rules, giving up to three neighbors.
                    _getNeighborIndexes = (time, col, row, dims) =>
                    {
                        var neighbors = new List<int>();
                        if (col > 0)
                        {
                            neighbors.Add(dims[2] * (dims[1] * time + (col - 1)) + row);
                        }

                        if (row > 0)
                        {
                            neighbors.Add(dims[2] * (dims[1] * time + col) + (row - 1));
                        }

                        if (time > 0)
                        {
                            neighbors.Add(dims[2] * (dims[1] * (time - 1) + col) + row);
                        }

                        return neighbors;
                    };
                    break;
            }
        }

        public override DataBlock<int> Apply(DataBlock<bool> source)
        {
            // Holds one Node slot per sample at the same flat index; background samples stay null.
            var labels = new Node[source.Dims[0]*source.Dims[1]*source.Dims[2]];
            // Each label handed out has its slot at sets[label - 1]; labels start at 1.
            var sets = new List<Node>();
            int label = 1;

            for (int time = 0; time < source.Dims[0]; time++)
            {
                for (int row = 0; row < source.Dims[2]; row++)
                {
                    for (int col = 0; col < source.Dims[1]; col++)
                    {
                        // Flat index of (time, col, row); for dims {2,3,4}, sample (1,2,3) is
                        // 4*(3*1+2)+3 = 23.
                        if (!source.Data[source.Dims[2]*(source.Dims[1]*time + col) + row])
                        {
                            continue;
                        }
                        
                        List<int> neighbors = _getNeighborIndexes(time, col, row, source.Dims);
                        // Keeps only foreground neighbors; this query and nodes below are lazy and
                        // run again at each Any, Min and foreach.
                        var neighborhood = neighbors.Where(item => source.Data[item]);

                        // With no foreground neighbor, the sample starts a singleton set with the
                        // next label.
                        if (!neighborhood.Any())
                        {
                            var x = new Node();
                            labels[source.Dims[2] * (source.Dims[1] * time + col) + row] = x;
                            MakeSet(x);
                            sets.Add(x);
                            x.value = label;
                            label++;
                            continue;
                        }

                        IEnumerable<Node> nodes = neighborhood.Select(item => labels[item]);
                        // Node.CompareTo orders by value, so the sample shares its lowest-labeled
                        // neighbor's node; neighbors labeled 3 and 5 give node 3.
                        labels[source.Dims[2] * (source.Dims[1] * time + col) + row] = nodes.Min();

                        // Unions every pair of neighbor nodes, self pairs included, so regions
                        // that meet at this sample join one tree.
                        foreach(Node innerNode in nodes)
                        {
                            foreach(Node outerNode in nodes)
                            {
                                sets[innerNode.value - 1] = Union(sets[innerNode.value - 1], outerNode);
                            }

                        }
                    }
                }
            }

            var block = new DataBlock<int>(source.Dims, source.Meta);

            for (int time = 0; time < source.Dims[0]; time++)
            {
                for (int row = 0; row < source.Dims[2]; row++)
                {
                    for (int col = 0; col < source.Dims[1]; col++)
                    {
                        // Only foreground samples are written; each gets the value of its tree's
                        // root, so merged regions share one label.
                        if(source.Data[source.Dims[2]*(source.Dims[1]*time + col) + row])
                            block.Set(time, col, row, Find(labels[source.Dims[2]*(source.Dims[1]*time + col) + row]).value);
                    }
                }
            }

            return block;
        }

        private void MakeSet(Node x)
        {
            x.parent = x;
            x.rank = 0;
        }

        /// <summary>
        /// Returns the root and points each node on the path straight at it, so later lookups are
        /// shorter.
        /// </summary>
        private Node Find(Node x)
        {
            if (x.parent != x)
            {
                x.parent = Find(x.parent);
            }
            return x.parent;
        }

        /// <summary>
        /// The lower-rank root goes under the other. On equal ranks y goes under x and x's rank
        /// grows, so two rank-0 singletons leave xRoot at rank 1. Returns the merged root.
        /// </summary>
        private Node Union(Node x, Node y)
        {
            var xRoot = Find(x);
            var yRoot = Find(y);

            if (xRoot == yRoot)
            {
                return xRoot;
            }
            if (xRoot.rank < yRoot.rank)
            {
                xRoot.parent = yRoot;
                return yRoot;
            }
            if (xRoot.rank > yRoot.rank)
            {
                yRoot.parent = xRoot;
                return xRoot;
            }
            yRoot.parent = xRoot;
            xRoot.rank = xRoot.rank + 1;
            return xRoot;
        }

        /// <summary>
        /// Value is the label given at creation; parent and rank form the disjoint-set forest.
        /// </summary>
        class Node : IComparable<Node>
        {
            public int value;
            public Node parent;
            public int rank;

            public int CompareTo(Node other)
            {
                return value.CompareTo(other.value);
            }
        }
    }
}
