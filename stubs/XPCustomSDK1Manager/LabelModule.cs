// Stand-in for the DTM's label module (an SDK module): the labels of the DTM, read from the string
// resources "<assembly>.Resources.labels_en" that the DTM's assembly ships.
using System.Resources;
using System.Runtime.InteropServices;
using CyleNor;
using SDKTYPELIBLib;

namespace XPCustomSDK1Manager
{
	[ProgId("MineLin.LabelModule")]
	public class LabelModule : IPacResource, ISDKLabelModule
	{
		private ResourceManager _Labels;

		public LabelModule(CWBaseDTM DTMModule)
		{
			_Labels = new ResourceManager(DTMModule.AssemblyName + ".Resources.labels_en", DTMModule.GetType().Assembly);
		}

		/// <summary>
		/// The label of an object, whatever its scope; null when the resources have none.
		/// </summary>
		public string GetResourceLabel(string strScope, string strObjectName)
		{
			return _Labels.GetString(strObjectName);
		}

		public string GetResourceDescription(string strScope, string strObjectName)
		{
			return null;
		}

		public string GetResourceEnumItem(string strScope, string strObjectName, int iIndex)
		{
			return null;
		}

		public string[] GetRootMenus(string strScope)
		{
			return null;
		}

		public string[,] GetMenuElements(string strScope, string strMenuName)
		{
			return null;
		}

		public int[] GetEnumItems(string strObjectName)
		{
			return null;
		}
	}
}
