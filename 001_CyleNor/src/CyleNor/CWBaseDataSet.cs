using System;
using System.Collections.Generic;

namespace CyleNor
{
	/// <summary>
	/// The variables of one data set of a business object, ordered by id; names are looked up
	/// case-insensitively.
	/// </summary>
	public class CWBaseDataSet : SortedList<int, CWGenericDataType>
	{
		/// <summary>
		/// The id GetIdByName returns when no variable has the name.
		/// </summary>
		internal const int _ciNoId = int.MinValue;

		/// <summary>
		/// Returns null when no variable has the id.
		/// </summary>
		public CWGenericDataType GetObject(int Id)
		{
			CWGenericDataType data;
			TryGetValue(Id, out data);
			return data;
		}

		public int GetIdByName(string Name)
		{
			foreach (KeyValuePair<int, CWGenericDataType> entry in this)
			{
				if (string.Compare(entry.Value.Name, Name, StringComparison.OrdinalIgnoreCase) == 0)
				{
					return entry.Key;
				}
			}
			return _ciNoId;
		}

		/// <summary>
		/// One above the highest id, starting at 1.
		/// </summary>
		public int NextId
		{
			get { return Count == 0 ? 1 : Keys[Count - 1] + 1; }
		}
	}
}
