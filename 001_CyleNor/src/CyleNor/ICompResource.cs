/*
 * Looks up resource text by scope and object name (labels, descriptions, enum item text), plus
 * root menu names and menu elements.
 */
namespace CyleNor
{
	[System.Runtime.InteropServices.ComVisible(false)]
	public interface ICompResource
	{
        string GetResourceLabel(string strScope, string strObjectName);
        string GetResourceDescription(string strScope, string strObjectName);
        string GetResourceEnumItem(string strScope, string strObjectName, int iIndex);
        string[] GetRootMenus(string strScope);
        string[,] GetMenuElements(string strScope, string strMenuName);
        int[] GetEnumItems(string strObjectName);
	}
}
