/*
 * Small immutable records with member-wise equality: a channel entry of index, name, frequency and
 * mode, an index/name pair, and a five-part workspace snapshot. Alongside them are a comparer that
 * orders Memory objects by Index and a 32-bit FNV-1a hash over strings. Each record's ToString
 * fills a format string taken from StringTable. Its hash code folds the field hashes in
 * declaration order, so two records with the same values in different fields hash differently.
 */
using System.Collections.Generic;
using System.Diagnostics;
using Flex.Smoothlake.FlexLib;


/// <summary>
/// The fields are fixed by the constructor and exposed read-only, so a record's hash stays stable
/// while it sits in a dictionary or set.
/// </summary>
internal sealed class ChannelRecord<T0, T1, T2, T3>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T0 index;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T1 name;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T2 freq;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T3 mode;

	[System.Diagnostics.DebuggerHidden]
	public ChannelRecord(T0 index, T1 name, T2 freq, T3 mode)
	{
		this.index = index;
		this.name = name;
		this.freq = freq;
		this.mode = mode;
	}

	public T0 Index
	{
		get
		{
			return this.index;
		}
	}

	public T1 Name
	{
		get
		{
			return this.name;
		}
	}

	public T2 Freq
	{
		get
		{
			return this.freq;
		}
	}

	public T3 Mode
	{
		get
		{
			return this.mode;
		}
	}

	[System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		ChannelRecord<T0, T1, T2, T3> other = obj as ChannelRecord<T0, T1, T2, T3>;
		// The first test is a reference comparison, since the class defines no == operator. The
		// "as" cast returns null for other types, including a ChannelRecord with different type
		// arguments, so those compare unequal. EqualityComparer.Default treats two null fields as
		// equal.
		return this == other || (other != null && EqualityComparer<T0>.Default.Equals(this.index, other.index) && EqualityComparer<T1>.Default.Equals(this.name, other.name) && EqualityComparer<T2>.Default.Equals(this.freq, other.freq) && EqualityComparer<T3>.Default.Equals(this.mode, other.mode));
	}

	[System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		// Starts from a fixed seed, then for each field multiplies the running value and adds that
		// field's hash. A null field contributes 0.
		return ((((-1110673874 + EqualityComparer<T0>.Default.GetHashCode(this.index)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.name)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.freq)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.mode));
	}

	[System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		string format = StringTable.GetString(-648330277);
		object[] values = new object[4];
		T0 indexValue = this.index;
		// Null fields are passed as null, which string.Format renders as an empty string.
		values[0] = (indexValue != null) ? indexValue.ToString() : null;
		T1 nameValue = this.name;
		values[1] = (nameValue != null) ? nameValue.ToString() : null;
		T2 freqValue = this.freq;
		values[2] = (freqValue != null) ? freqValue.ToString() : null;
		T3 modeValue = this.mode;
		values[3] = (modeValue != null) ? modeValue.ToString() : null;
		// A null provider means the current culture formats the placeholders. The values are
		// already strings, produced by each field's own ToString.
		return string.Format(null, format, values);
	}

}


/// <summary>
/// Orders Memory objects ascending by Index. For example, Index 3 against Index 7 gives -4, so 3
/// sorts first.
/// </summary>
internal sealed class MemoryComparer : IComparer<Memory>
{
	public MemoryComparer()
	{
	}

	public int Compare(Memory x, Memory y)
	{
		return x.Index - y.Index;
	}
}


/// <summary>
/// The same pattern as ChannelRecord, with two fields. The lowercase property name "index" is part
/// of its public surface.
/// </summary>
internal sealed class IndexNamePair<T0, T1>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T0 indexValue;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T1 nameValue;

	[System.Diagnostics.DebuggerHidden]
	public IndexNamePair(T0 index, T1 name)
	{
		this.indexValue = index;
		this.nameValue = name;
	}

	public T0 index
	{
		get
		{
			return this.indexValue;
		}
	}

	public T1 Name
	{
		get
		{
			return this.nameValue;
		}
	}

	[System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		IndexNamePair<T0, T1> other = obj as IndexNamePair<T0, T1>;
		return this == other || (other != null && EqualityComparer<T0>.Default.Equals(this.indexValue, other.indexValue) && EqualityComparer<T1>.Default.Equals(this.nameValue, other.nameValue));
	}

	[System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		return ((1965454903 + EqualityComparer<T0>.Default.GetHashCode(this.indexValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.nameValue));
	}

	[System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		string format = StringTable.GetString(-648330471);
		object[] values = new object[2];
		T0 first = this.indexValue;
		values[0] = (first != null) ? first.ToString() : null;
		T1 second = this.nameValue;
		values[1] = (second != null) ? second.ToString() : null;
		return string.Format(null, format, values);
	}

}


/// <summary>
/// 32-bit FNV-1a, using the standard offset basis 2166136261 and prime 16777619. Each step XORs in
/// a character and then multiplies, with the product wrapping modulo 2^32. For "a" (0x61), the
/// single step gives 0xE40C292C.
/// </summary>
internal static class Fnv1aHasher
{
	internal static uint ComputeHash(string value)
	{
		uint hash;
		// Null hashes to 0, while the empty string hashes to the offset basis 2166136261, so the
		// two stay distinct.
		if (value == null)
		{
			hash = 0u;
		}
		else
		{
			hash = 2166136261u;
			for (int i = 0; i < value.Length; i++)
			{
				// Works on UTF-16 code units, not UTF-8 bytes. Non-ASCII text therefore hashes
				// differently from byte-wise FNV-1a.
				uint c = (uint)value[i];
				hash = (c ^ hash) * 16777619u;
			}
		}
		return hash;
	}
}


/// <summary>
/// An immutable bundle of five values, named stacks, favorites, modes, memories and scanbanks. It
/// has the same equality, hashing and formatting pattern as the other records.
/// </summary>
internal sealed class WorkspaceSnapshot<T0, T1, T2, T3, T4>
{
	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T0 stacksValue;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T1 favoritesValue;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T2 modesValue;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T3 memoriesValue;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)] readonly T4 scanbanksValue;

	[System.Diagnostics.DebuggerHidden]
	public WorkspaceSnapshot(T0 stacks, T1 favorites, T2 modes, T3 memories, T4 scanbanks)
	{
		this.stacksValue = stacks;
		this.favoritesValue = favorites;
		this.modesValue = modes;
		this.memoriesValue = memories;
		this.scanbanksValue = scanbanks;
	}

	public T0 stacks
	{
		get
		{
			return this.stacksValue;
		}
	}

	public T1 favorites
	{
		get
		{
			return this.favoritesValue;
		}
	}

	public T2 modes
	{
		get
		{
			return this.modesValue;
		}
	}

	public T3 memories
	{
		get
		{
			return this.memoriesValue;
		}
	}

	public T4 scanbanks
	{
		get
		{
			return this.scanbanksValue;
		}
	}

	[System.Diagnostics.DebuggerHidden]
	public override bool Equals(object obj)
	{
		WorkspaceSnapshot<T0, T1, T2, T3, T4> other = obj as WorkspaceSnapshot<T0, T1, T2, T3, T4>;
		return this == other || (other != null && EqualityComparer<T0>.Default.Equals(this.stacksValue, other.stacksValue) && EqualityComparer<T1>.Default.Equals(this.favoritesValue, other.favoritesValue) && EqualityComparer<T2>.Default.Equals(this.modesValue, other.modesValue) && EqualityComparer<T3>.Default.Equals(this.memoriesValue, other.memoriesValue) && EqualityComparer<T4>.Default.Equals(this.scanbanksValue, other.scanbanksValue));
	}

	[System.Diagnostics.DebuggerHidden]
	public override int GetHashCode()
	{
		// Five fields are folded in declaration order from their own seed. Swapping two values of
		// the same type changes the hash.
		return (((((-1030937531 + EqualityComparer<T0>.Default.GetHashCode(this.stacksValue)) * -1521134295 + EqualityComparer<T1>.Default.GetHashCode(this.favoritesValue)) * -1521134295 + EqualityComparer<T2>.Default.GetHashCode(this.modesValue)) * -1521134295 + EqualityComparer<T3>.Default.GetHashCode(this.memoriesValue)) * -1521134295 + EqualityComparer<T4>.Default.GetHashCode(this.scanbanksValue));
	}

	[System.Diagnostics.DebuggerHidden]
	public override string ToString()
	{
		string format = StringTable.GetString(-648330309);
		object[] values = new object[5];
		T0 stacksItem = this.stacksValue;
		values[0] = (stacksItem != null) ? stacksItem.ToString() : null;
		T1 favoritesItem = this.favoritesValue;
		values[1] = (favoritesItem != null) ? favoritesItem.ToString() : null;
		T2 modesItem = this.modesValue;
		values[2] = (modesItem != null) ? modesItem.ToString() : null;
		T3 memoriesItem = this.memoriesValue;
		values[3] = (memoriesItem != null) ? memoriesItem.ToString() : null;
		T4 scanbanksItem = this.scanbanksValue;
		values[4] = (scanbanksItem != null) ? scanbanksItem.ToString() : null;
		return string.Format(null, format, values);
	}

}
