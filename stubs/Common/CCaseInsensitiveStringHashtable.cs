// Stand-in for the maker's Common library: a hashtable whose string keys ignore case.
using System;
using System.Collections;

namespace Common
{
	public class CCaseInsensitiveStringHashtable : Hashtable
	{
		public CCaseInsensitiveStringHashtable() : base(StringComparer.OrdinalIgnoreCase)
		{
		}

		/// <summary>
		/// A shallow copy that keeps ignoring the case of its keys.
		/// </summary>
		public new Hashtable Clone()
		{
			return (Hashtable)base.Clone();
		}
	}
}
