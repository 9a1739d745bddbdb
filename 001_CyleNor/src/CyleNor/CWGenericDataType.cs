using System;
using System.Globalization;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// One variable of a business object: a name, a value that keeps the boxed type it was created
	/// with, a unit, its persistence flags and its handling.
	/// </summary>
	public class CWGenericDataType
	{
		#region Data Members

		private string _strName;
		private object _Value;
		private string _strUnit;
		private PERSISTENT _Persistent;
		private HANDLING _Handling = HANDLING.READWRITE;
		private ValueChanged _ValueChanged;

		/// <summary>
		/// Set by the business object that holds the variable; told of every value and handling change.
		/// </summary>
		internal ObjectChanged Changed;

		#endregion

		#region Constructor

		public CWGenericDataType(string Name, object InitialValue, string Unit, PERSISTENT Persistent)
		{
			_strName = Name;
			_Value = InitialValue;
			_strUnit = Unit;
			_Persistent = Persistent;
		}

		#endregion

		#region Properties

		public string Name
		{
			get { return _strName; }
		}

		public string Unit
		{
			get { return _strUnit; }
		}

		/// <summary>
		/// Any flag other than NOTHING makes the value persistent and exported.
		/// </summary>
		public PERSISTENT Persistent
		{
			get { return _Persistent; }
		}

		/// <summary>
		/// A new value is converted to the type of the value it replaces, so a byte variable stays a
		/// byte when a GUI writes an Int32. Every assignment, even of an equal value, is reported to the
		/// value delegates and then to the holding business object.
		/// </summary>
		public object Value
		{
			get { return _Value; }
			set
			{
				_Value = ConvertValue(value);
				ValueChanged valueChanged = _ValueChanged;
				if (valueChanged != null)
				{
					valueChanged(_Value);
				}
				OnChanged();
			}
		}

		public byte Byte
		{
			get { return Convert.ToByte(_Value); }
		}

		public HANDLING Handling
		{
			get { return _Handling; }
			set
			{
				_Handling = value;
				OnChanged();
			}
		}

		#endregion

		#region Delegates

		public void AddValueDelegate(ValueChanged Delegate)
		{
			_ValueChanged += Delegate;
		}

		/// <summary>
		/// Removes a delegate equal to the given one (same target and method).
		/// </summary>
		public void RemoveValueDelegate(ValueChanged Delegate)
		{
			_ValueChanged -= Delegate;
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Converts a value to the type of the current value; throws if it cannot be converted.
		/// </summary>
		internal object ConvertValue(object NewValue)
		{
			if (NewValue != null && _Value is IConvertible && NewValue.GetType() != _Value.GetType())
			{
				return Convert.ChangeType(NewValue, _Value.GetType(), CultureInfo.InvariantCulture);
			}
			return NewValue;
		}

		private void OnChanged()
		{
			ObjectChanged changed = Changed;
			if (changed != null)
			{
				changed(this);
			}
		}

		#endregion
	}
}
