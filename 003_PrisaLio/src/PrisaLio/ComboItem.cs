/*
 * Pairs a display text with an integer value for list controls. ToString returns the text, so a
 * combo box shows it, and Compare matches entries on both fields.
 */
using System.Runtime.InteropServices;

namespace PrisaLio
{
	/// <summary>
	/// List entry holding a display text and its numeric value.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(false)]
	public class ComboItem
	{
		#region Variables
		private string m_strItem;
		private int m_iValue;
		#endregion Variables

		#region Methods

		public ComboItem( string strItem, int iValue )
		{
			m_strItem = strItem;
			m_iValue = iValue;
		}

		#endregion Methods

		#region Properties

		public string Item
		{
			get
			{
				return m_strItem;
			}
		}

		public int Value
		{
			get
			{
				return m_iValue;
			}
		}

		#endregion Properties

		#region General Methods

		public override string ToString()
		{
			return m_strItem;
		}

		/// <summary>
		/// Returns true only when both value and text are equal, using ordinal string equality; a
		/// null argument gives false instead of throwing.
		/// </summary>
		public bool Compare(ComboItem comboItem)
		{
			bool blnValue = false;

			if(comboItem != null) 
			{
				if( (m_iValue == comboItem.Value) && (m_strItem == comboItem.Item) ) 
				{
					blnValue = true;
				}
			}

			return blnValue;
		}

		#endregion
	}
}
