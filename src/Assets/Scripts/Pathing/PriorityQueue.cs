/*
 * Keeps values in a list sorted by ascending integer priority. Dequeue and Peek take the lowest
 * priority from the front, while Enqueue finds its slot with a linear scan.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class PriorityQueue<TValue> : IEnumerable, IEnumerable<TValue>
{
	private struct PriorityQueueEntry
	{
		public int priority;
		public TValue value;
	}

	private List<PriorityQueueEntry> m_items = new List<PriorityQueueEntry>();

    public PriorityQueue()
	{

	}

    IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public int Count
	{
		get
		{
			return m_items.Count;
		}
	}

    public IEnumerator<TValue> GetEnumerator()
	{
		foreach (var item in m_items)
		{
			yield return item.value;
		}
	}

	public void Enqueue(TValue val, int pri)
	{
		PriorityQueueEntry entry = new PriorityQueueEntry();
		entry.priority = pri;
		entry.value = val;
		Insert(entry);
	}

    /// <summary>
    /// Inserts before the first entry whose priority is not lower. With priorities [1, 3, 3, 5], a
    /// new 3 lands at index 1, ahead of the existing 3s, so among equal priorities the newest comes
    /// out first.
    /// </summary>
    private void Insert(PriorityQueueEntry entry)
	{
		if (m_items.Count > 0)
		{
			int index = 0;
			while (index < m_items.Count && entry.priority > m_items[index].priority)
			{
				index++;
			}
			m_items.Insert(index, entry);
		}
		else
		{
			m_items.Add(entry);
		}
	}

    public void RemoveAll(Predicate<TValue> match)
	{
		m_items.RemoveAll(v => match(v.value));
	}

	/// <summary>
	/// Throws from the list indexer when the queue is empty; Peek does the same.
	/// </summary>
	public TValue Dequeue()
	{
		var res = m_items[0].value;
		m_items.RemoveAt(0);
		return res;
	}

	public TValue Peek()
	{
		return m_items[0].value;
	}
}
