// Stand-in for the maker's GUI SDK observers (CWGenericSDKModule): the component interfaces of a module,
// the SDK's handle of a business-object variable, and the observer of one variable. The observer
// reports the attributes it watches when it starts and on each change of the variable, on the thread of
// the control it reports to, with the values the variable had when it changed.
using System;
using System.Windows.Forms;
using CWBaseDefinitions;
using CyleNor;
using SDKTYPELIBLib;

namespace CWGenericSDKModule
{
	public interface IXPObserverCallback
	{
		void OnUpdate(int iVariable, enumSDKStdAttributeObserver enObserver, object varNewValue);
	}

	public interface IXPComponent
	{
		bool Initialize(IXPComponentManager pComponentManager, ISDKManager pManager, ISDKLabelModule pLabelModule, string strCurrentLanguage);
		void Release();
	}

	/// <summary>
	/// Keeps the components of a module: each is initialized when added and released with the module.
	/// </summary>
	public interface IXPComponentManager
	{
		void AddComponent(string strName, IXPComponent Component);
	}

	/// <summary>
	/// The SDK's handle of a variable of a business object.
	/// </summary>
	public class CWSDKObjectID : ISDKDDObjectID
	{
		public readonly CWCustomBusinessObject BO;
		public readonly DATASET DataSet;
		public readonly int Id;

		public CWSDKObjectID(CWCustomBusinessObject BO, DATASET DataSet, int Id)
		{
			this.BO = BO;
			this.DataSet = DataSet;
			this.Id = Id;
		}
	}

	public class CWSingleObserver : IXPComponent
	{
		private enumSDKAccessType _Access;
		private string _strVariable;
		private IXPObserverCallback _Callback;
		private int _iHandle;
		private enumSDKStdAttributeObserver[] _Attributes;
		private CWSDKObjectID _Id;
		private CWGenericDataType _Variable;

		public CWSingleObserver(enumSDKAccessType Access, string strVariable, IXPObserverCallback Callback, int iHandle,
			enumSDKStdAttributeObserver[] Attributes)
		{
			_Access = Access;
			_strVariable = strVariable;
			_Callback = Callback;
			_iHandle = iHandle;
			_Attributes = Attributes;
		}

		/// <summary>
		/// Starts observing; false when the DTM has no variable of the name.
		/// </summary>
		public bool Initialize(IXPComponentManager pComponentManager, ISDKManager pManager, ISDKLabelModule pLabelModule, string strCurrentLanguage)
		{
			_Id = pManager.GetObjectID(_Access, _strVariable) as CWSDKObjectID;
			if (_Id == null)
			{
				CWLog.Log("No variable " + _strVariable);
				return false;
			}
			_Variable = _Id.BO.GetObject(_Id.DataSet, _Id.Id);
			_Id.BO.ObservedObjectChanged += new ObjectChanged(OnObjectChanged);
			_Id.BO.StartObserveValue(_Id.DataSet, _Id.Id);
			return true;
		}

		public void Release()
		{
			if (_Id != null)
			{
				_Id.BO.ObservedObjectChanged -= new ObjectChanged(OnObjectChanged);
				_Id.BO.StopObserveValue(_Id.DataSet, _Id.Id);
				_Id = null;
			}
		}

		/// <summary>
		/// A variable has no state of its own: it is reported as valid offline.
		/// </summary>
		private void OnObjectChanged(CWGenericDataType Changed)
		{
			if (Changed != _Variable)
			{
				return;
			}
			object[] aValues = new object[_Attributes.Length];
			for (int i = 0; i < _Attributes.Length; i++)
			{
				switch (_Attributes[i])
				{
					case enumSDKStdAttributeObserver.SDKStdAttributeObserverValue:
						aValues[i] = Changed.Value;
						break;
					case enumSDKStdAttributeObserver.SDKStdAttributeObserverHandling:
						aValues[i] = (int)Changed.Handling;
						break;
					default:
						aValues[i] = enumSDKObserverStatusType.SDKObserverStatusValidOffline;
						break;
				}
			}
			Control control = _Callback as Control;
			if (control != null && control.InvokeRequired)
			{
				control.BeginInvoke(new Action<object[]>(Report), new object[] { aValues });
			}
			else
			{
				Report(aValues);
			}
		}

		private void Report(object[] aValues)
		{
			for (int i = 0; i < aValues.Length && _Id != null; i++)
			{
				_Callback.OnUpdate(_iHandle, _Attributes[i], aValues[i]);
			}
		}
	}
}
