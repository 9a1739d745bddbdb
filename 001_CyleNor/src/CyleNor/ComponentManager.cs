using System;
using System.Collections;
using CWBaseDefinitions;

namespace CyleNor
{
	/// <summary>
	/// The DTM's registry of add-on components, keyed by name. It hands the DTM modules to each
	/// component, collects the functions of the ICompModuleProvider components, tells which of
	/// them supplies the GUI container of a function, and is the DTM's GUI connector.
	/// </summary>
	public class ComponentManager : IComponentManager, CWBASEINTERFACESLib.ICWGUIConnector
	{
		#region private data

		private Hashtable _Components = new Hashtable();
		private CWBaseDTM _DTMModule;
		private CWBaseComm _CommModule;
		private CWBaseBusinessObject _BOModule;

		#endregion

		public ComponentManager()
		{
		}

		/// <summary>
		/// Stores the modules and initializes every registered component with them and the DTM's
		/// tracer. Components added later are initialized when added.
		/// </summary>
		public void InitializeComponent(CWBaseDTM DTMModule, CWBaseComm CommModule, CWBaseBusinessObject BOModule)
		{
			_DTMModule = DTMModule;
			_CommModule = CommModule;
			_BOModule = BOModule;

			foreach (IComponent component in _Components.Values)
			{
				component.InitializeComponent(_DTMModule, _CommModule, _BOModule, _DTMModule.Tracer);
			}
		}

		/// <summary>
		/// Releases every component and empties the registry.
		/// </summary>
		public void Release()
		{
			foreach (IComponent component in _Components.Values)
			{
				component.ReleaseComponent();
			}
			_Components.Clear();
			_DTMModule = null;
			_CommModule = null;
			_BOModule = null;
		}

		#region IComponentManager

		/// <summary>
		/// Registers the component under its name (replacing one of the same name) and initializes
		/// it when the modules are already known.
		/// </summary>
		public void AddComponent(string strComponentName, IComponent pComponent)
		{
			_Components[strComponentName] = pComponent;
			if (null != _DTMModule)
			{
				pComponent.InitializeComponent(_DTMModule, _CommModule, _BOModule, _DTMModule.Tracer);
			}
		}

		/// <summary>
		/// Releases the component and removes it; an unknown name does nothing.
		/// </summary>
		public void RemoveComponent(string strComponentName)
		{
			IComponent component = GetComponent(strComponentName);
			if (null != component)
			{
				component.ReleaseComponent();
				_Components.Remove(strComponentName);
			}
		}

		/// <summary>
		/// The component registered under the name, or null.
		/// </summary>
		public IComponent GetComponent(string strComponentName)
		{
			return (IComponent)_Components[strComponentName];
		}

		#endregion

		#region module providers

		/// <summary>
		/// Lets every ICompModuleProvider component add its functions.
		/// </summary>
		public void GetFunctions(ref FunctionInfo FuncInfo)
		{
			foreach (object component in _Components.Values)
			{
				if (component is ICompModuleProvider)
				{
					((ICompModuleProvider)component).GetFunctions(ref FuncInfo);
				}
			}
		}

		/// <summary>
		/// The outer GUID of the provider handling the function; false when none handles it.
		/// </summary>
		public bool GetGUIContainerGuid(int functionId, ref string strGuid)
		{
			ICompModuleProvider provider = GetProvider(functionId);
			if (null != provider)
			{
				strGuid = provider.GetOuterGuid(functionId);
			}
			return (null != provider);
		}

		/// <summary>
		/// The outer ProgId of the provider handling the function; false when none handles it.
		/// </summary>
		public bool GetGUIContainerProgId(int functionId, ref string strProgId)
		{
			ICompModuleProvider provider = GetProvider(functionId);
			if (null != provider)
			{
				strProgId = provider.GetOuterProgID(functionId);
			}
			return (null != provider);
		}

		#endregion

		#region ICWGUIConnector

		/// <summary>
		/// Hands the control of a function's user interface to the provider handling the function, which
		/// connects it to the DTM; false when none handles it.
		/// </summary>
		public bool StartActiveXModule(int functionId, string invokeId, object ctrlInner)
		{
			ICompModuleProvider provider = GetProvider(functionId);
			return (null != provider) && provider.StartActiveXModule(provider.GetInnerProgID(functionId), functionId, invokeId, ctrlInner);
		}

		public bool CloseActiveXModule(int functionId, string invokeId)
		{
			ICompModuleProvider provider = GetProvider(functionId);
			return (null != provider) && provider.CloseActiveXModule(functionId, invokeId);
		}

		#endregion

		#region private helpers

		private ICompModuleProvider GetProvider(int functionId)
		{
			ICompModuleProvider provider = null;
			foreach (object component in _Components.Values)
			{
				if (component is ICompModuleProvider && ((ICompModuleProvider)component).IsHandlingFunction(functionId))
				{
					provider = (ICompModuleProvider)component;
					break;
				}
			}
			return provider;
		}

		#endregion
	}
}
