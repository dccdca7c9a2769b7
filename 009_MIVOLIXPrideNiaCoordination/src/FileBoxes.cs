/*
 * Holds FileBox objects in an ordered list; each typed member hands the call to the base class's
 * List view, which checks every value before storing it.
 */
using System;

namespace MIVOLIX.PrideNia.Coordination {
    /// <summary>
    /// FileBoxes のコレクション
    /// </summary>
    public class FileBoxes : System.Collections.CollectionBase {
       public FileBox this[int index] {
            get {
                return((FileBox)List[index]);
            }
            set{
                List[index] = value;
            }
        }

        /// <summary>
        /// Returns the zero-based slot the item landed in, so the first add gives 0; a null value
        /// is refused by the base class and not stored.
        /// </summary>
        public int Add(FileBox value) {
            return (List.Add(value));
        }

        public int IndexOf(FileBox value) {
            return (List.IndexOf(value));
        }

        public void Insert(int index, FileBox value) {
            List.Insert(index, value);
        }

        public void Remove(FileBox value) {
            List.Remove(value);
        }

        public bool Contains(FileBox value) {
            return (List.Contains(value));
        }
    }

}
