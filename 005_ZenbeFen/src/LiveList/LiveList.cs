/*
 * Models a device list document for the XmlSerializer, with a root LiveList element holding a
 * DeviceList of Device elements and a StatusInformation element. Each class exposes public
 * properties marked XmlIgnore for callers, and the serializer reads and writes the
 * double-underscore fields instead. Value-type fields that may be left out of the XML are paired
 * with a bool field whose name adds Specified: the serializer writes the element only when that
 * flag is true, and sets the flag when it reads the element. Container properties create their
 * backing object on first access, so callers can fill a fresh LiveList without null checks.
 */
namespace ZenbeFen.LiveList
{
    using System.Xml.Serialization;
    using System;
    using System.ComponentModel;
    
    /// <summary>
    /// Thin wrapper over a deviceCollection: every member goes through the DeviceCollection
    /// property, so the first call of any kind creates the backing list.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="deviceList")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    public class deviceList {
        
        /// <summary>
        /// DispId -4 is the COM dispatch id for a new enumerator, which lets COM-style clients
        /// enumerate the devices; .NET foreach also binds to this public method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator()
        {
            return DeviceCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Returns the same instance it was given, so a caller can add and then keep setting fields
        /// on it.
        /// </summary>
        public device Add(device obj)
        {
            return this.DeviceCollection.Add(obj);
        }
    
        /// <summary>
        /// An index outside 0..Count-1 throws ArgumentOutOfRangeException from the underlying
        /// ArrayList.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public device this[int index]
        {
            get
            {
                return DeviceCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count
        {
            get
            {
                return DeviceCollection.Count;
            }
        }

        public void Clear()
        {
            DeviceCollection.Clear();
        }

        /// <summary>
        /// Fetches the item first so it can be returned, then removes it by reference. ArrayList
        /// removes the first match, so if the same instance is stored at indexes 1 and 3, Remove(3)
        /// returns it but takes out the copy at index 1.
        /// </summary>
        public device Remove( int index )
        {
            device temp = DeviceCollection[index];
            DeviceCollection.Remove(temp);
            return temp;
        }

        /// <summary>
        /// The argument is typed object, so this binds to ArrayList.Remove(object) rather than the
        /// typed overload; an object not in the list is ignored without error.
        /// </summary>
        public void Remove( object obj )
        {
            DeviceCollection.Remove(obj);
        }

        /// <summary>
        /// XmlElement with a typed element name flattens the collection: each item is written as a
        /// Device element directly inside the deviceList element, with no extra wrapper element.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        [XmlElement(typeof(device), ElementName="Device", IsNullable=false)]
        public deviceCollection __DeviceCollection;
        
        /// <summary>
        /// Lazy creation keeps every wrapper method from hitting a null list. A null assigned here
        /// is replaced by a new empty collection on the next read.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public deviceCollection DeviceCollection {
            get {
                if ((__DeviceCollection == null)) {
                    this.__DeviceCollection = new deviceCollection();
                }
                return this.__DeviceCollection;
            }
            set {
                this.__DeviceCollection = value;
            }
        }
    }
    
    /// <summary>
    /// A single device entry. Every property setter writes the matching __ field, and the
    /// value-type setters also raise its Specified flag so that the value is written out on
    /// serialization.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="device")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class device {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string ID {
            get {
                return this.__ID;
            }
            set {
                this.__ID = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public byte NodeAddress {
            get {
                return this.__NodeAddress;
            }
            set {
                this.__NodeAddress = value;
                // Without this flag the serializer would skip NodeAddress on output, even after a
                // value was assigned.
                this.__NodeAddressSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string Tag {
            get {
                return this.__Tag;
            }
            set {
                this.__Tag = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string DeviceID {
            get {
                return this.__DeviceID;
            }
            set {
                this.__DeviceID = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public uint ManufacturerID {
            get {
                return this.__ManufacturerID;
            }
            set {
                this.__ManufacturerID = value;
                // The element is only written once this setter has run, or after a document
                // containing ManufacturerID has been read; a new device leaves it out.
                this.__ManufacturerIDSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string ManufacturerName {
            get {
                return this.__ManufacturerName;
            }
            set {
                this.__ManufacturerName = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ushort DeviceType {
            get {
                return this.__DeviceType;
            }
            set {
                this.__DeviceType = value;
                this.__DeviceTypeSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public byte DeviceRevision {
            get {
                return this.__DeviceRevision;
            }
            set {
                this.__DeviceRevision = value;
                this.__DeviceRevisionSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public byte DDRevision {
            get {
                return this.__DDRevision;
            }
            set {
                this.__DDRevision = value;
                this.__DDRevisionSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public DeviceClass DeviceClass {
            get {
                return this.__DeviceClass;
            }
            set {
                this.__DeviceClass = value;
                this.__DeviceClassSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string DeviceName {
            get {
                return this.__DeviceName;
            }
            set {
                this.__DeviceName = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool UnComplete {
            get {
                return this.__UnComplete;
            }
            set {
                this.__UnComplete = value;
                this.__UnCompleteSpecified = true;
            }
        }
        
        /// <summary>
        /// Written as an XML attribute named ID with the xs:ID data type, not as a child element
        /// like the other fields.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="ID", DataType="ID")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __ID;

        [XmlElement(ElementName="NodeAddress", IsNullable=false, DataType="unsignedByte")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public byte __NodeAddress;

        /// <summary>
        /// Read by the XmlSerializer by naming convention; it stays public and XmlIgnore so that it
        /// is never written as its own element.
        /// </summary>
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __NodeAddressSpecified;

        [XmlElement(ElementName="Tag", IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __Tag;

        [XmlElement(ElementName="DeviceID", IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __DeviceID;

        [XmlElement(ElementName="ManufacturerID", IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __ManufacturerID;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __ManufacturerIDSpecified;

        [XmlElement(ElementName="ManufacturerName", IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __ManufacturerName;

        [XmlElement(ElementName="DeviceType", IsNullable=false, DataType="unsignedShort")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public ushort __DeviceType;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __DeviceTypeSpecified;

        [XmlElement(ElementName="DeviceRevision", IsNullable=false, DataType="unsignedByte")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public byte __DeviceRevision;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __DeviceRevisionSpecified;

        [XmlElement(ElementName="DDRevision", IsNullable=false, DataType="unsignedByte")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public byte __DDRevision;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __DDRevisionSpecified;

        /// <summary>
        /// The DeviceClass enum is serialized by member name. Its value appears only when
        /// __DeviceClassSpecified is true.
        /// </summary>
        [XmlElement(ElementName="DeviceClass", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public DeviceClass __DeviceClass;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __DeviceClassSpecified;

        [XmlElement(ElementName="DeviceName", IsNullable=false, DataType="string")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public string __DeviceName;

        [XmlElement(ElementName="UnComplete", IsNullable=false, DataType="boolean")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __UnComplete;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __UnCompleteSpecified;
        
        /// <summary>
        /// Setting ID and Tag through the properties keeps the string fields non-null. The two
        /// flags are forced true so that NodeAddress and UnComplete are always written, even at
        /// their default 0 and false.
        /// </summary>
        public device() {
            this.ID = "";
            this.__NodeAddressSpecified = true;
            this.Tag = "";
            this.__UnCompleteSpecified = true;
        }
    }
    
    /// <summary>
    /// Status block for the list, holding a count of incomplete devices and a Status value. It uses
    /// the same property-plus-Specified scheme as device.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="statusInormation")]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class statusInormation {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public uint UnCompleteDevices {
            get {
                return this.__UnCompleteDevices;
            }
            set {
                this.__UnCompleteDevices = value;
                this.__UnCompleteDevicesSpecified = true;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public Status Status {
            get {
                return this.__Status;
            }
            set {
                this.__Status = value;
                this.__StatusSpecified = true;
            }
        }
        
        [XmlElement(ElementName="UnCompleteDevices", IsNullable=false, DataType="unsignedInt")]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public uint __UnCompleteDevices;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __UnCompleteDevicesSpecified;

        [XmlElement(ElementName="Status", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public Status __Status;
        
        [XmlIgnore()]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public bool __StatusSpecified;
        
        /// <summary>
        /// Both flags start true, so both elements are written even when the values were never set,
        /// for example UnCompleteDevices as 0.
        /// </summary>
        public statusInormation() {
            this.__UnCompleteDevicesSpecified = true;
            this.__StatusSpecified = true;
        }
    }
    
    /// <summary>
    /// Root type passed to the XmlSerializer. Its element name and namespace must match the
    /// incoming document, or deserialization fails.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlRootAttribute(ElementName="LiveList", Namespace="http://schemas.example/2007/LiveList", IsNullable=false)]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class LiveList {
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public deviceList DeviceList {
            get {
                // A new LiveList has null fields and would serialize with no DeviceList element.
                // Reading this property once creates an empty list, which is then written.
                if ((this.__DeviceList == null)) {
                    this.__DeviceList = new deviceList();
                }
                return this.__DeviceList;
            }
            set {
                this.__DeviceList = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public statusInormation StatusInformation {
            get {
                if ((this.__StatusInformation == null)) {
                    this.__StatusInformation = new statusInormation();
                }
                return this.__StatusInformation;
            }
            set {
                this.__StatusInformation = value;
            }
        }
        
        /// <summary>
        /// IsNullable=false means that a null field is omitted instead of being written with
        /// xsi:nil.
        /// </summary>
        [XmlElement(typeof(deviceList), ElementName="DeviceList", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public deviceList __DeviceList;
        
        [XmlElement(typeof(statusInormation), ElementName="StatusInformation", IsNullable=false)]
        [EditorBrowsable(EditorBrowsableState.Advanced)]
        public statusInormation __StatusInformation;
    }
    
    /// <summary>
    /// ArrayList with device-typed overloads. The base Add(object) is still reachable, and a
    /// non-device item added that way makes the typed indexer throw InvalidCastException.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Advanced)]
    [Serializable()]
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    public class deviceCollection : System.Collections.ArrayList
    {
        /// <summary>
        /// Adds the item and returns it, so the add can be chained with property setting.
        /// </summary>
        public device Add(device obj)
        {
            base.Add(obj);
            return obj;
        }

        /// <summary>
        /// Appends a device built by its constructor, with empty ID and Tag and the NodeAddress and
        /// UnComplete flags set, and returns it for filling in.
        /// </summary>
        public device Add(
                )
        {
            return this.Add(new device());
        }
        
        public void Insert(int index, device obj)
        {
            base.Insert(index, obj);
        }
        
        public void Remove(device obj)
        {
            base.Remove(obj);
        }
        
        public device this[int index]
        {
            get
            {
                // The cast converts each ArrayList slot back to device. A null slot comes back as
                // null.
                return ((device)(base[index]));
            }
            set
            {
                base[index] = value;
            }
        }
    }
}
