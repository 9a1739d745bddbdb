/*
 * Delegates for change notifications, each carrying one changed aspect: value, unit, status, whole
 * data object, range, valid enums, validity or icon.
 */
using CyleNor;

namespace CyleNor
{
    public delegate void ValueChanged(object Changed);
    public delegate void UnitChanged(string Changed);

    public delegate void StatusChanged(CWBaseDefinitions.OBJECT_STATUS Changed);
    public delegate void ObjectChanged(CWGenericDataType Changed);
    public delegate void RangeChanged(object[] Changed);
    public delegate void ValidEnumsChanged(int[] Changed);
    public delegate void ValidityChanged(bool Changed);

    public delegate void IconChanged(int Changed);
}
