using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using System.Text;
using System.Xml;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// Business object that keeps its variables as CWGenericDataType objects by data set and id. A
	/// derived class hands over its data sets with SetDataSet and adds its variables with AddObject.
	/// ONLINE uses the online set when one was given; every other data set, and ONLINE without an
	/// online set, uses the main set: the offline set, or the online set when there is no offline
	/// one. AddObject fills the main set.
	/// </summary>
	public abstract class CWCustomBusinessObject : CWBaseBusinessObject
	{
		#region Data Members

		private const string _cstrPersistPrefix = "_BO_";
		private const string _cstrFdtNamespace = "x-schema:FDTDataTypesSchema.xml";
		private const string _cstrXPathDtmVariable = "//x:FDT/x:DtmDevice/x:ExportedVariables/fdt:DtmVariables/fdt:DtmVariables/fdt:DtmVariable";
		private const string _cstrVarUserLevel = "__DDC__FDTUserLevel";
		private const string _cstrVarDatasetLock = "__DDC__DATASETLOCKSTATE";

		private CWBaseDataSet _OnlineDataSet;
		private CWBaseDataSet _OfflineDataSet;

		/// <summary>
		/// The pseudo-variables of INTERNAL_VARS: the user level (an int of USERLEVEL) and the data set
		/// lock (1 while the data set is locked by others, else 0). They belong to no data set.
		/// </summary>
		private CWBaseDataSet _InternalVars = new CWBaseDataSet();
		private CWGenericDataType _UserLevel;
		private CWGenericDataType _DatasetLock;

		private ArrayList _Observed = new ArrayList();

		#endregion

		#region Events

		/// <summary>
		/// Raised with the variable when an observed variable changes its value or handling, and once
		/// when StartObserveValue begins observing it.
		/// </summary>
		public event ObjectChanged ObservedObjectChanged;

		#endregion

		#region Constructor

		protected CWCustomBusinessObject()
		{
			_UserLevel = new CWGenericDataType(_cstrVarUserLevel, (int)USERLEVEL.USER_LEVEL_OBSERVER, "", PERSISTENT.NOTHING);
			_DatasetLock = new CWGenericDataType(_cstrVarDatasetLock, 0, "", PERSISTENT.NOTHING);
			AddToDataSet(_InternalVars, (int)INTERNAL_VARS.FDT_USER_LEVEL, _UserLevel, null);
			AddToDataSet(_InternalVars, (int)INTERNAL_VARS.LOCK_DATASET, _DatasetLock, null);
		}

		#endregion

		#region Data sets and objects

		protected void SetDataSet(CWBaseDataSet OnlineDataSet, CWBaseDataSet OfflineDataSet)
		{
			_OnlineDataSet = OnlineDataSet;
			_OfflineDataSet = OfflineDataSet;
		}

		private CWBaseDataSet MainDataSet
		{
			get { return _OfflineDataSet != null ? _OfflineDataSet : _OnlineDataSet; }
		}

		private CWBaseDataSet GetDataSet(DATASET enDataSet)
		{
			if (enDataSet == DATASET.ONLINE && _OnlineDataSet != null)
			{
				return _OnlineDataSet;
			}
			return MainDataSet;
		}

		/// <summary>
		/// False when the id is taken. ChangeCallBack (may be null) is called with the variable on each
		/// change of its value or handling.
		/// </summary>
		public override bool AddObject(int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			return AddToDataSet(MainDataSet, NewId, data, ChangeCallBack);
		}

		/// <summary>
		/// Adds the variable under the next free id of the main data set.
		/// </summary>
		public bool AddObject(CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			return AddObject(MainDataSet.NextId, data, ChangeCallBack);
		}

		private bool AddToDataSet(CWBaseDataSet dataSet, int NewId, CWGenericDataType data, ObjectChanged ChangeCallBack)
		{
			if (dataSet.ContainsKey(NewId))
			{
				return false;
			}
			dataSet.Add(NewId, data);
			data.Changed += ChangeCallBack;
			data.Changed += new ObjectChanged(OnObjectChanged);
			return true;
		}

		/// <summary>
		/// Also finds the INTERNAL_VARS pseudo-variables. Returns null for an unknown id.
		/// </summary>
		public override CWGenericDataType GetObject(DATASET enDataSet, int ValueId)
		{
			CWGenericDataType data = _InternalVars.GetObject(ValueId);
			return data != null ? data : GetDataSet(enDataSet).GetObject(ValueId);
		}

		/// <summary>
		/// Returns int.MinValue when no variable has the name.
		/// </summary>
		public override int GetIdByName(DATASET dataset, string VariableName)
		{
			int iId = _InternalVars.GetIdByName(VariableName);
			return iId != CWBaseDataSet._ciNoId ? iId : GetDataSet(dataset).GetIdByName(VariableName);
		}

		public override bool ShowObject(DATASET enDataSet, int ValueId)
		{
			return GetObject(enDataSet, ValueId) != null;
		}

		#endregion

		#region Values

		/// <summary>
		/// Null for an unknown id.
		/// </summary>
		public override object GetValue(DATASET enDataSet, int ObjectId)
		{
			CWGenericDataType data = GetObject(enDataSet, ObjectId);
			return data != null ? data.Value : null;
		}

		/// <summary>
		/// Sets the value without the checks of a GUI write; false for an unknown id.
		/// </summary>
		public override bool SetValue(DATASET enDataSet, int ObjectId, object Value)
		{
			CWGenericDataType data = GetObject(enDataSet, ObjectId);
			if (data == null)
			{
				return false;
			}
			data.Value = Value;
			return true;
		}

		/// <summary>
		/// The program's own write; there is no device behind the variables, so it is SetValue.
		/// </summary>
		public override bool WriteValue(DATASET enDataSet, int ObjectId, object Value)
		{
			return SetValue(enDataSet, ObjectId, Value);
		}

		#endregion

		#region GUI access

		public override void StartObserveValue(DATASET enDataSet, int ObjectId)
		{
			CWGenericDataType data = GetObject(enDataSet, ObjectId);
			if (data != null)
			{
				lock (_Observed)
				{
					_Observed.Add(data);
				}
				OnObjectChanged(data);
			}
		}

		/// <summary>
		/// Ends one StartObserveValue of the variable.
		/// </summary>
		public override void StopObserveValue(DATASET enDataSet, int ObjectId)
		{
			lock (_Observed)
			{
				_Observed.Remove(GetObject(enDataSet, ObjectId));
			}
		}

		/// <summary>
		/// Converts the value to the variable's type; false for an unknown id or a value that does not
		/// convert.
		/// </summary>
		public override bool PreValidateGUIValue(DATASET enDataSet, int ObjectId, ref object Value)
		{
			CWGenericDataType data = GetObject(enDataSet, ObjectId);
			if (data == null)
			{
				return false;
			}
			try
			{
				Value = data.ConvertValue(Value);
			}
			catch (Exception)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// A GUI may write only to an existing variable that is not read-only, while the user is more
		/// than an observer and the data set is not locked by others.
		/// </summary>
		public override bool ValidateGUIValue(DATASET enDataSet, int ObjectId, object Value)
		{
			CWGenericDataType data = GetObject(enDataSet, ObjectId);
			return data != null && data.Handling != HANDLING.READONLY
				&& (int)_UserLevel.Value != (int)USERLEVEL.USER_LEVEL_OBSERVER
				&& (int)_DatasetLock.Value == 0;
		}

		/// <summary>
		/// Pre-validates, validates and sets the value, and marks the data set changed.
		/// </summary>
		public override bool WriteGUIValue(DATASET enDataSet, int ObjectId, object Value)
		{
			if (!PreValidateGUIValue(enDataSet, ObjectId, ref Value) || !ValidateGUIValue(enDataSet, ObjectId, Value))
			{
				return false;
			}
			GetObject(enDataSet, ObjectId).Value = Value;
			DatasetChanged = true;
			return true;
		}

		/// <summary>
		/// The menu calls of a GUI's menu walk only check that the menu and value variables exist; the
		/// values are written by WriteGUIValue.
		/// </summary>
		public override bool StartMenu(DATASET enDataSet, int ObjectId)
		{
			return GetObject(enDataSet, ObjectId) != null;
		}

		public override bool ExitMenu(DATASET enDataSet, int ObjectId)
		{
			return GetObject(enDataSet, ObjectId) != null;
		}

		public override bool EnterMenuObject(DATASET enDataSet, int MenuId, int ValueId)
		{
			return GetObject(enDataSet, MenuId) != null && GetObject(enDataSet, ValueId) != null;
		}

		public override bool ExitMenuObject(DATASET enDataSet, int MenuId, int ValueId)
		{
			return GetObject(enDataSet, MenuId) != null && GetObject(enDataSet, ValueId) != null;
		}

		private void OnObjectChanged(CWGenericDataType Changed)
		{
			bool bObserved;
			lock (_Observed)
			{
				bObserved = _Observed.Contains(Changed);
			}
			ObjectChanged observedObjectChanged = ObservedObjectChanged;
			if (bObserved && observedObjectChanged != null)
			{
				observedObjectChanged(Changed);
			}
		}

		#endregion

		#region User level and data set lock

		internal override void SetUserLevel(USERLEVEL enLevel)
		{
			_UserLevel.Value = (int)enLevel;
		}

		/// <summary>
		/// The data set is locked by others; GUI writes are refused until UnlockDataset.
		/// </summary>
		public override void LockDataset()
		{
			_DatasetLock.Value = 1;
		}

		public override void UnlockDataset()
		{
			_DatasetLock.Value = 0;
		}

		#endregion

		#region Export, import, documentation and persistence

		/// <summary>
		/// Unless the mode is NOTHING, appends the persistent variables of the main data set to the
		/// DtmDevice node as ExportedVariables/fdt:DtmVariables/fdt:DtmVariables/fdt:DtmVariable with
		/// fdt:name and fdt:Value/fdt:Variant/@value (invariant culture). Always true, so the DtmDevice
		/// node is kept.
		/// </summary>
		public override bool ExportVariables(XmlDocument xmlDocument, XmlNode rootNode, EXPORT exportMode)
		{
			if (exportMode != EXPORT.NOTHING)
			{
				XmlElement elVariables = xmlDocument.CreateElement("fdt", "DtmVariables", _cstrFdtNamespace);
				foreach (KeyValuePair<int, CWGenericDataType> entry in MainDataSet)
				{
					if (entry.Value.Persistent != PERSISTENT.NOTHING)
					{
						XmlElement elVariable = xmlDocument.CreateElement("fdt", "DtmVariable", _cstrFdtNamespace);
						elVariable.SetAttribute("name", _cstrFdtNamespace, entry.Value.Name);
						XmlElement elVariant = xmlDocument.CreateElement("fdt", "Variant", _cstrFdtNamespace);
						elVariant.SetAttribute("value", Convert.ToString(entry.Value.Value, CultureInfo.InvariantCulture));
						elVariable.AppendChild(xmlDocument.CreateElement("fdt", "Value", _cstrFdtNamespace)).AppendChild(elVariant);
						elVariables.AppendChild(elVariable);
					}
				}
				XmlNode elExported = rootNode.AppendChild(xmlDocument.CreateElement("ExportedVariables", rootNode.NamespaceURI));
				elExported.AppendChild(xmlDocument.CreateElement("fdt", "DtmVariables", _cstrFdtNamespace)).AppendChild(elVariables);
			}
			return true;
		}

		/// <summary>
		/// Unless the mode is NOTHING, sets each variable of the main data set named in the exported
		/// variables (see ExportVariables) to its value there.
		/// </summary>
		public override bool ImportVariables(XmlSeeker xmlSeeker, EXPORT exportMode)
		{
			if (exportMode != EXPORT.NOTHING)
			{
				foreach (XmlElement elVariable in xmlSeeker.SelectNodes(_cstrXPathDtmVariable))
				{
					CWGenericDataType data = MainDataSet.GetObject(MainDataSet.GetIdByName(elVariable.GetAttribute("name", _cstrFdtNamespace)));
					if (data != null)
					{
						data.Value = elVariable["Value", _cstrFdtNamespace]["Variant", _cstrFdtNamespace].GetAttribute("value");
					}
				}
			}
			return true;
		}

		/// <summary>
		/// One DocumentVariable (fdt:name, value, unit) for each variable of the data set.
		/// </summary>
		public override string CreateDocumentation(string strModule, DATASET dataSet)
		{
			StringBuilder strDocument = new StringBuilder();
			foreach (KeyValuePair<int, CWGenericDataType> entry in GetDataSet(dataSet))
			{
				strDocument.Append("<DocumentVariable fdt:name=\"" + BaseFunctions.XmlEscapeString(entry.Value.Name) +
					"\" value=\"" + BaseFunctions.XmlEscapeString(Convert.ToString(entry.Value.Value)) +
					"\" unit=\"" + BaseFunctions.XmlEscapeString(entry.Value.Unit) + "\"/>");
			}
			return strDocument.ToString();
		}

		/// <summary>
		/// Restores the values saved by SavePersistentData.
		/// </summary>
		public override void LoadPersistentData(Hashtable dict)
		{
			foreach (KeyValuePair<int, CWGenericDataType> entry in MainDataSet)
			{
				string strKey = _cstrPersistPrefix + entry.Key;
				if (dict.Contains(strKey))
				{
					entry.Value.Value = dict[strKey];
				}
			}
		}

		/// <summary>
		/// Writes the value of each persistent variable of the main data set under "_BO_" + id.
		/// </summary>
		public override void SavePersistentData(ResXResourceWriter resWriter)
		{
			foreach (KeyValuePair<int, CWGenericDataType> entry in MainDataSet)
			{
				if (entry.Value.Persistent != PERSISTENT.NOTHING)
				{
					resWriter.AddResource(_cstrPersistPrefix + entry.Key, entry.Value.Value);
				}
			}
		}

		#endregion
	}
}
