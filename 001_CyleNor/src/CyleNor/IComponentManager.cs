/*
 * Registry of IComponent instances keyed by name, with add, remove and lookup by that name.
 */
namespace CyleNor
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public interface IComponentManager
    {
        void AddComponent (string strComponentName, IComponent pComponent);
        void RemoveComponent(string strComponentName);
        IComponent GetComponent(string strComponentName);
    }
}
