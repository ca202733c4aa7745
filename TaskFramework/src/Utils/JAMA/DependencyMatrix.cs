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
        /// Takes row and column i out: later rows and columns move up by one, as later subtasks do
        /// in the subtask list, so each remaining dependency stays between the same two subtasks.
        /// An index outside the matrix changes nothing.
        /// </summary>
        public void removeAllDependenciesForTask(int i)
        {
            if (i < 0 || i >= getSize())
            {
                return;
            }
            bool[,] remaining = new bool[getSize(), getSize()];
            for (int row = 0; row < getSize(); row++)
            {
                for (int column = 0; column < getSize(); column++)
                {
                    if (row != i && column != i)
                    {
                        remaining[row < i ? row : row - 1, column < i ? column : column - 1] = dependencies[row, column];
                    }
                }
            }
            dependencies = remaining;
        }

        public void clearAllDependencies()
        {
            Array.Clear(dependencies);
        }
    }
}
