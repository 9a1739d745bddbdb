using System;
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// Class PacResource.
	/// Handler for the domain resource.
	/// </summary>
	public class PacResource : IPacResource
	{
		/// <summary>
		/// reference to CWBaseDTM
		/// </summary>
		private CWBaseDTM _DTMModule;

		// domain IPacResource interface:
		private IPacResource _PacResource;

		/// <summary>
		/// Default constructor
		/// </summary>
		/// <param name="DTMModule">domain controller</param>
		public PacResource(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
		}

		/// <summary>
		/// frees any reference
		/// </summary>
		protected internal virtual void Release()
		{
			_DTMModule = null;
		}

		/// <summary>
		/// Gets the usable flag.
		/// </summary>
		/// <value><c>true</c> if this instance is usable; otherwise, <c>false</c>.</value>
		public bool IsUsable
		{
			// This stays false until a non-null manager is set, and Release does not reset it.
			get{return (_PacResource != null); }
		}

		/// <summary>
		/// pass resource information to this class.
		/// If pPacResource is null the resource manager is not changed.
		/// </summary>
		/// <param name="pPacResource">resource information interface or null</param>
		/// <returns>true if resource was initialized</returns>
		public bool SetResourceManager(IPacResource pPacResource)
		{
			// A null argument keeps the current manager, so a working manager can never be cleared
			// through this method.
			bool bRet = false;
			if (pPacResource != null)
			{
				_PacResource = pPacResource;
				bRet = true;
			}
			return(bRet);
		}

		/// <summary>
		/// Returns the resource label corresponding to the resource information object in the global scope.
		/// </summary>
		/// <param name="strObjectName">name of the resource information object</param>
		/// <returns>resource label with the required language</returns>
		public string GetResourceLabel(string strObjectName)
		{
			string strRet = null;

			if (_PacResource != null)
			{
				// These calls use the fixed "GLOBAL" scope; the two-argument overloads take any
				// scope.
				strRet = _PacResource.GetResourceLabel("GLOBAL", strObjectName);
			}
			// Null is returned when no manager is set, so callers cannot tell a missing manager
			// from a missing resource.
			return (strRet);
		}

		/// <summary>
		/// Returns the resource label corresponding to the resource information object in the specified scope.
		/// </summary>
		/// <param name="strScope">specifies the scope of the resource. Use "GLOBAL",
		/// NOT null!</param>
		/// <param name="strObjectName">ObjectName of resource</param>
		/// <returns>resource label with the required language</returns>
		public string GetResourceLabel(string strScope, string strObjectName)
		{
			string strRet = null;

			if (_PacResource != null)
			{
				// The scope is passed through unchecked, so a null scope goes straight to the
				// host.
				strRet = _PacResource.GetResourceLabel(strScope, strObjectName);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns the resource description corresponding to the resource information object in the global scope.
		/// </summary>
		/// <param name="strObjectName">name of the resource information object</param>
		/// <returns>resource description with the required language</returns>
		public string GetResourceDescription(string strObjectName)
		{
			string strRet = null;

			if (_PacResource != null)
			{
				strRet = _PacResource.GetResourceDescription("GLOBAL", strObjectName);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns the resource description corresponding to the resource information object in the specified scope.
		/// </summary>
		/// <param name="strScope">specifies the scope of the resource. Use "GLOBAL",
		/// NOT null!</param>
		/// <param name="strObjectName">name of the resource information object</param>
		/// <returns>resource description with the required language</returns>
		public string GetResourceDescription(string strScope, string strObjectName)
		{
			string strRet = null;

			if (_PacResource != null)
			{
				strRet = _PacResource.GetResourceDescription(strScope, strObjectName);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns the resource enum item corresponding to the resource information object in the global scope.
		/// </summary>
		/// <param name="strObjectName">name of the resource information object</param>
		/// <param name="iIndex">the index in the enum list</param>
		/// <returns>resource enum item with the required language</returns>
		public string GetResourceEnumItem(string strObjectName, int iIndex)
		{
			string strRet = null;

			if (_PacResource != null)
			{
				// The index is not range-checked here; validation is left to the host.
				strRet = _PacResource.GetResourceEnumItem("GLOBAL", strObjectName, iIndex);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns the enum string corresponding to the resource information object in the specified scope.
		/// The index is the position of the return string in the enum list.
		/// </summary>
		/// <param name="strScope">specifies the scope of the resource. Use "GLOBAL",
		/// NOT null!</param>
		/// <param name="strObjectName">Object Name of the resource information object</param>
		/// <param name="iIndex">the index in the enum list</param>
		/// <returns>resource enum item with the required language</returns>
		public string GetResourceEnumItem(string strScope, string strObjectName, int iIndex)
		{
			string strRet = null;

			if (_PacResource != null)
			{
				strRet = _PacResource.GetResourceEnumItem(strScope, strObjectName, iIndex);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns all the top level menu-strings in the specified scope.
		/// </summary>
		/// <param name="strScope">specifies the scope of the resource. use "GLOBAL"</param>
		/// <returns>Array of strings with names of top level menus</returns>
		public string[] GetRootMenus(string strScope)
		{
			string[] strRet = null;

			if (_PacResource != null)
			{
				strRet = _PacResource.GetRootMenus(strScope);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns the elements of the specified menu in the specified scope.
		/// </summary>
		/// <param name="strScope">specifies the scope of the resource. use "GLOBAL"</param>
		/// <param name="strMenuName">menu for which information is returned</param>
		/// <returns>Two dimensional array where: first element: string of type of item. second element: string of name to show. Null if no menu elements found.</returns>
		public string[,] GetMenuElements(string strScope, string strMenuName)
		{
			string[,] strRet = null;

			if (_PacResource != null)
			{
				// The result is passed through unchanged, including null when the host finds no
				// elements.
				strRet = _PacResource.GetMenuElements(strScope, strMenuName);
			}
			return (strRet);
		}

		/// <summary>
		/// Returns all enumItems of an object defined in global scope
		/// </summary>
		/// <param name="strObjectName">name of the resource information object</param>
		/// <returns>Array of enumItems</returns>
		public int[] GetEnumItems(string strObjectName)
		{
			int[] strRet = null;

			if (_PacResource != null)
			{
				// There is no scope argument; the lookup is done by object name alone.
				strRet = _PacResource.GetEnumItems(strObjectName);
			}
			return (strRet);
		}
	}
}
