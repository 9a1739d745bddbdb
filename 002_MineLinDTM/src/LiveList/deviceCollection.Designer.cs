namespace MineLinDTM.LiveList
{
    using System.Xml.Serialization;

    [System.Serializable]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    public class deviceCollection : System.Collections.ArrayList {
        
        public device Add(device obj) {
            base.Add(obj);
            return obj;
        }
        
        public device Add() {
            return this.Add(new device());
        }
        
        public void Insert(int index, device obj) {
            base.Insert(index, obj);
        }
        
        public void Remove(device obj) {
            base.Remove(obj);
        }
        
        public new device this[int index] {
            get {
                return (device)base[index];
            }
            set {
                base[index] = value;
            }
        }
    }
}
