/*
 * Holds Master objects in an ordered list; each typed member hands the call to the base class's
 * List view.
 */
using System;

namespace MIVOLIX.PrideNia.Coordination {
    /// <summary>
    /// Masters のコレクション
    /// </summary>
    public class Masters : System.Collections.CollectionBase {
        public Master this[int index] {
            get {
                return((Master)List[index]);
            }
            set{
                List[index] = value;
            }
        }

        public int Add(Master value) {
            return (List.Add(value));
        }

        /// <summary>
        /// Compares with Equals and returns -1 when nothing matches, so Contains gives false in the
        /// same cases.
        /// </summary>
        public int IndexOf(Master value) {
            return (List.IndexOf(value));
        }

        public void Insert(int index, Master value) {
            List.Insert(index, value);
        }

        /// <summary>
        /// Only the first matching entry goes; a value not in the list makes the base class throw
        /// ArgumentException.
        /// </summary>
        public void Remove(Master value) {
            List.Remove(value);
        }

        public bool Contains(Master value) {
            return (List.Contains(value));
        }
    }
}
