// Stand-in for NGUI's BetterList<T>: a list with a public buffer and size, as NGUI has it.
using System;
using System.Collections.Generic;

public class BetterList<T>
{
    public T[] buffer;
    public int size = 0;

    public delegate int CompareFunc(T left, T right);

    public IEnumerator<T> GetEnumerator()
    {
        if (buffer != null)
            for (int i = 0; i < size; ++i)
                yield return buffer[i];
    }

    public T this[int i]
    {
        get { return buffer[i]; }
        set { buffer[i] = value; }
    }

    void AllocateMore()
    {
        T[] newList = (buffer != null) ? new T[Math.Max(buffer.Length << 1, 32)] : new T[32];
        if (buffer != null && size > 0) buffer.CopyTo(newList, 0);
        buffer = newList;
    }

    public void Clear() { size = 0; }

    public void Release() { size = 0; buffer = null; }

    public void Add(T item)
    {
        if (buffer == null || size == buffer.Length) AllocateMore();
        buffer[size++] = item;
    }

    public bool Contains(T item) { return IndexOf(item) != -1; }

    public int IndexOf(T item)
    {
        if (buffer == null) return -1;
        EqualityComparer<T> comp = EqualityComparer<T>.Default;
        for (int i = 0; i < size; ++i)
            if (comp.Equals(buffer[i], item)) return i;
        return -1;
    }

    public bool Remove(T item)
    {
        int index = IndexOf(item);
        if (index < 0) return false;
        RemoveAt(index);
        return true;
    }

    public void RemoveAt(int index)
    {
        if (buffer != null && index > -1 && index < size)
        {
            --size;
            buffer[index] = default(T);
            for (int b = index; b < size; ++b) buffer[b] = buffer[b + 1];
            buffer[size] = default(T);
        }
    }

    public T[] ToArray()
    {
        T[] result = new T[size];
        if (size > 0) Array.Copy(buffer, result, size);
        return result;
    }

    // a stable sort of the used part of the buffer (equal items keep their order, as with NGUI's bubble sort)
    public void Sort(CompareFunc comparer)
    {
        if (buffer == null) return;
        for (int i = 1; i < size; ++i)
        {
            T item = buffer[i];
            int j = i - 1;
            while (j >= 0 && comparer(buffer[j], item) > 0)
            {
                buffer[j + 1] = buffer[j];
                --j;
            }
            buffer[j + 1] = item;
        }
    }
}
