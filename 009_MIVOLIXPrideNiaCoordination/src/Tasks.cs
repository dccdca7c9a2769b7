/*
 * Keeps a list typed to Task on top of CollectionBase, with each member passing straight through
 * to the inner List.
 */
using System;
using System.Collections;

namespace MIVOLIX.PrideNia.Coordination
{

	public class Tasks : System.Collections.CollectionBase
	{


		public Task this[int index]
		{
			// The cast fails if a non-Task object was stored through the base IList.
			get { return (Task)List[index]; }
			set { List[index] = value; }
		}

		public int Add(Task value)
		{
			// Returns the zero-based index where the task was appended.
			return (List.Add(value));
		}





		public int IndexOf(Task value)
		{
			return (List.IndexOf(value));
		}




		public void Insert(int index, Task value)
		{
			List.Insert(index, value);
		}





		public void Remove(Task value)
		{
			List.Remove(value);
		}


		public bool Contains(Task value)
		{
			return (List.Contains(value));
		}



	}
}
