/*
 * Static helpers for subtask graphs held in a DependencyMatrix, where cell (i, j) means j depends
 * on i. They provide a depth-first cycle check, lookups of a node's prerequisites and dependents,
 * the nodes with no prerequisite, and a copy of a matrix at a new size. Alongside these sit a
 * parent-chain walk that catches a task being placed under itself or its own descendant, bit
 * helpers on a long bitmap, and GUID ids. No helper keeps state between calls.
 */
using System;
using System.Collections.Generic;
using TaskFramework.Core;
using TaskFramework.Utils.JAMA;

namespace TaskFramework.Utils
{
    public static class TaskUtils
    {
        public static String generateUniqueID() => Guid.NewGuid().ToString();

        /// <summary>
        /// True when task2 is task1 or stands above it, so adding task2 under task1 would close a
        /// loop in the hierarchy.
        /// </summary>
        public static bool haveCommonAncestorTask(LordevelSyncTask task1, LordevelSyncTask task2)
        {
            // Walks up from task1 until a task with no parent. For example, with A the parent of
            // B, the call (B, A) visits B and then A, and returns true.
            for (LordevelSyncTask ancestor = task1; ancestor != null; ancestor = ancestor.getParentTask())
            {
                if (ancestor == task2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Index must be 0 to 63, because C# uses only the low six bits of a long shift count, so
        /// index 64 would set bit 0 again; for example, setBit(5, 1) gives 7.
        /// </summary>
        public static long setBit(long bitMap, int index) => bitMap | (1L << index);

        public static bool isBitSet(long bitMap, int index) => (bitMap & (1L << index)) != 0;

        /// <summary>
        /// Ignores its argument and always returns 0.
        /// </summary>
        public static long resetAllBits(long bitMap) => 0;

        public static bool isCyclic(DependencyMatrix matrix)
        {
            // 0 unvisited, 1 on the current path, 2 done.
            int[] marks = new int[matrix.getSize()];
            // Starts a search from every node still unvisited, so that parts of the graph not
            // reachable from node 0 are checked too.
            for (int node = 0; node < marks.Length; node++)
            {
                if (marks[node] == 0 && reachesPath(node, matrix, marks))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool reachesPath(int node, DependencyMatrix matrix, int[] marks)
        {
            marks[node] = 1;
            foreach (int dependent in getDependentNodeIndices(node, matrix))
            {
                // Meeting a node marked 1 means an edge leads back onto the current path, which is
                // a cycle. With edges 0→1 and 1→0: node 0 is marked, then 1 is marked, and 1's
                // dependent 0 is already marked 1, so the result is true. Nodes marked 2 are
                // skipped.
                if (marks[dependent] == 1 || (marks[dependent] == 0 && reachesPath(dependent, matrix, marks)))
                {
                    return true;
                }
            }
            // A node is marked done only after all its dependents have been searched without
            // finding a cycle, so later searches need not enter it again.
            marks[node] = 2;
            return false;
        }

        /// <summary>
        /// Subtasks that depend on no other subtask.
        /// </summary>
        public static List<int> getInitialNodes(DependencyMatrix matrix)
        {
            List<int> initialNodes = new List<int>();
            for (int node = 0; node < matrix.getSize(); node++)
            {
                // A cell (i, i) counts as a prerequisite of i, so such a node is never initial.
                if (getPreRequisiteNodes(node, matrix).Count == 0)
                {
                    initialNodes.Add(node);
                }
            }
            return initialNodes;
        }

        public static List<int> getDependentNodeIndices(int index, DependencyMatrix matrix)
        {
            List<int> dependents = new List<int>();
            for (int node = 0; node < matrix.getSize(); node++)
            {
                // Reads row index; getPreRequisiteNodes reads column index instead.
                if (matrix.hasDependency(index, node))
                {
                    dependents.Add(node);
                }
            }
            return dependents;
        }

        public static List<int> getPreRequisiteNodes(int index, DependencyMatrix matrix)
        {
            List<int> preRequisites = new List<int>();
            for (int node = 0; node < matrix.getSize(); node++)
            {
                if (matrix.hasDependency(node, index))
                {
                    preRequisites.Add(node);
                }
            }
            return preRequisites;
        }

        /// <summary>
        /// A size x size matrix holding the top-left part of the given one.
        /// </summary>
        public static DependencyMatrix optimizeDependencyMatrixSize(DependencyMatrix matrix, int size)
        {
            DependencyMatrix optimized = new DependencyMatrix(size);
            // Copies only the overlap: growing leaves the new rows and columns empty, and
            // shrinking drops dependencies that touch an index at or above size. For example, a
            // 3×3 matrix with (0, 2) and (1, 0), resized to 2, keeps only (1, 0).
            int common = Math.Min(size, matrix.getSize());
            for (int i = 0; i < common; i++)
            {
                for (int j = 0; j < common; j++)
                {
                    if (matrix.hasDependency(i, j))
                    {
                        optimized.addDependency(i, j);
                    }
                }
            }
            return optimized;
        }
    }
}
