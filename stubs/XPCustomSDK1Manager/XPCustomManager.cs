// Stand-in for the maker's GUI SDK manager (XPCustomSDK1Manager): the DTM component that starts the
// SDK modules a DTM names by ProgId. Here it starts the label module, which hands the DTM its labels.
using System;
using System.Runtime.InteropServices;
using CWBaseDefinitions;
using CyleNor;

namespace XPCustomSDK1Manager
{
	public class XPCustomManager : BaseComponent, ICompModuleProvider
	{
		/// <summary>
		/// Creates the module class of this library whose ProgId is given. A module that provides
		/// labels becomes the resource manager of the DTM.
		/// </summary>
		public bool StartModule(string strModuleName, string strModuleProgID, string strInitString, long lFlags)
		{
			foreach (Type type in GetType().Assembly.GetTypes())
			{
				foreach (ProgIdAttribute progId in type.GetCustomAttributes(typeof(ProgIdAttribute), false))
				{
					if (progId.Value == strModuleProgID)
					{
						object module = Activator.CreateInstance(type, new object[] { DTMModule });
						return !(module is IPacResource) || DTMModule.Resource.SetResourceManager((IPacResource)module);
					}
				}
			}
			return false;
		}

		public void GetFunctions(ref FunctionInfo FuncInfo)
		{
		}

		public bool IsHandlingFunction(int functionId)
		{
			return false;
		}

		public string GetOuterProgID(int functionId)
		{
			return "";
		}

		public string GetOuterGuid(int functionId)
		{
			return "";
		}

		public string GetInnerProgID(int functionId)
		{
			return "";
		}

		public bool IsHandlingControl(object ctrlInner)
		{
			return false;
		}

		public bool StartActiveXModule(string strModuleProgId, int functionId, string invokeId, object ctrlInner)
		{
			return false;
		}

		public bool CloseActiveXModule(int functionId, string strInvokeId)
		{
			return false;
		}
	}
}
