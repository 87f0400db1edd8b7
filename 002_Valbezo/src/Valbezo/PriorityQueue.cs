/*
 * A queue of values ordered by key: Peek and Dequeue give the entry with the smallest key, and
 * entries of equal key come out in the order they went in.
 */
using System.Collections.Generic;

namespace Valbezo
{
	public class PriorityQueue<TKey, TValue>
	{
		private struct Entry
		{
			public KeyValuePair<TKey, TValue> pair;
			public long order;
		}

		private List<Entry> _heap = new List<Entry>();
		private long _nextOrder = 0;
		private IComparer<TKey> _comparer = Comparer<TKey>.Default;

		public int Count
		{
			get { return _heap.Count; }
		}

		public void Enqueue(TKey key, TValue value)
		{
			Entry entry = new Entry();
			entry.pair = new KeyValuePair<TKey, TValue>(key, value);
			entry.order = _nextOrder++;
			_heap.Add(entry);
			int child = _heap.Count - 1;
			while (child > 0)
			{
				int parent = (child - 1) / 2;
				if (!Less(child, parent))
				{
					break;
				}
				Swap(child, parent);
				child = parent;
			}
		}

		/// <summary>
		/// The entry with the smallest key; throws when the queue is empty.
		/// </summary>
		public KeyValuePair<TKey, TValue> Peek()
		{
			if (_heap.Count == 0)
			{
				throw new System.InvalidOperationException("The priority queue is empty");
			}
			return _heap[0].pair;
		}

		public KeyValuePair<TKey, TValue> Dequeue()
		{
			KeyValuePair<TKey, TValue> first = Peek();
			int last = _heap.Count - 1;
			_heap[0] = _heap[last];
			_heap.RemoveAt(last);
			int parent = 0;
			while (true)
			{
				int smallest = parent;
				int left = 2 * parent + 1;
				int right = left + 1;
				if (left < _heap.Count && Less(left, smallest))
				{
					smallest = left;
				}
				if (right < _heap.Count && Less(right, smallest))
				{
					smallest = right;
				}
				if (smallest == parent)
				{
					break;
				}
				Swap(parent, smallest);
				parent = smallest;
			}
			return first;
		}

		public void Clear()
		{
			_heap.Clear();
		}

		private bool Less(int a, int b)
		{
			int compare = _comparer.Compare(_heap[a].pair.Key, _heap[b].pair.Key);
			return compare < 0 || (compare == 0 && _heap[a].order < _heap[b].order);
		}

		private void Swap(int a, int b)
		{
			Entry entry = _heap[a];
			_heap[a] = _heap[b];
			_heap[b] = entry;
		}
	}
}
