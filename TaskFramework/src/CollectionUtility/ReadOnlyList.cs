using System.Collections.Generic;

namespace CollectionUtility
{
    /// <summary>
    /// Read-only view over a list; changes to the list show through it.
    /// </summary>
    public class ReadOnlyList<T> : System.Collections.ObjectModel.ReadOnlyCollection<T>
    {
        public ReadOnlyList(List<T> list) : base(list) {}
    }
}
