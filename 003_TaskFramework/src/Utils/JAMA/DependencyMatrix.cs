using System;

namespace TaskFramework.Utils.JAMA
{
    /// <summary>
    /// Square matrix of the dependencies between the subtasks of one task, indexed by subtask
    /// index. Cell (i, j) set means subtask j depends on subtask i.
    /// </summary>
    public class DependencyMatrix
    {
        private bool[,] dependencies;

        public DependencyMatrix(int size)
        {
            dependencies = new bool[size, size];
        }

        public int getSize() => dependencies.GetLength(0);

        public bool hasDependency(int i, int j) => dependencies[i, j];

        /// <summary>
        /// Records that subtask j depends on subtask i: i must end before j starts, and i's output
        /// becomes j's input.
        /// </summary>
        public void addDependency(int i, int j)
        {
            dependencies[i, j] = true;
        }

        public void removeDependency(int i, int j)
        {
            dependencies[i, j] = false;
        }

        /// <summary>
        /// Clears row and column i; an index outside the matrix changes nothing.
        /// </summary>
        public void removeAllDependenciesForTask(int i)
        {
            if (i < 0 || i >= getSize())
            {
                return;
            }
            for (int k = 0; k < getSize(); k++)
            {
                dependencies[i, k] = false;
                dependencies[k, i] = false;
            }
        }

        public void clearAllDependencies()
        {
            Array.Clear(dependencies);
        }
    }
}
