/*
 * Declares the same six members as ICompResource but is a separate type, so implementing one does
 * not satisfy the other.
 */
namespace CyleNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IPacResource
    {
        string GetResourceLabel(string strScope, string strObjectName);
        string GetResourceDescription(string strScope, string strObjectName);
        string GetResourceEnumItem(string strScope, string strObjectName, int iIndex);
        string[] GetRootMenus(string strScope);
        string[,] GetMenuElements(string strScope, string strMenuName);
        int[] GetEnumItems(string strObjectName);
    }
}
