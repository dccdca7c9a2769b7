/*
 * Holds User objects in an ordered list; each typed member hands the call to the base class's List
 * view.
 */
using System;

namespace MIVOLIX.PrideNia.Coordination {
    /// <summary>
    /// Users のコレクション
    /// </summary>
    public class Users : System.Collections.CollectionBase {
        /// <summary>
        /// Valid indexes run from 0 to Count - 1, and any other index throws
        /// ArgumentOutOfRangeException; the setter replaces the entry in place.
        /// </summary>
        public User this[int index] {
            get {
                return((User)List[index]);
            }
            set{
                List[index] = value;
            }
        }

        public int Add(User value) {
            return (List.Add(value));
        }

        public int IndexOf(User value) {
            return (List.IndexOf(value));
        }

        /// <summary>
        /// An index equal to Count appends, so Insert(0, x) on an empty list works; later entries
        /// shift up by one.
        /// </summary>
        public void Insert(int index, User value) {
            List.Insert(index, value);
        }

        public void Remove(User value) {
            List.Remove(value);
        }

        public bool Contains(User value) {
            return (List.Contains(value));
        }
    }
}
