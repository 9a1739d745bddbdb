/*
 * Defines the XML shape of a live list: a LiveList root that holds a device list and status
 * information, written and read by XmlSerializer. Each public double-underscore field is what the
 * serializer handles, while the matching property, marked XmlIgnore, is what code uses. The root
 * and deviceList properties create their child object on first read, so callers never get null
 * from them. Value-type fields pair with a Specified flag that XmlSerializer checks to decide
 * whether to write the element, and property setters raise that flag, so assigning through a
 * property makes the element appear. deviceList passes its collection members on to a
 * deviceCollection, and the device and statusInormation constructors preset some flags so those
 * elements are written even when never assigned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;

namespace MineLinDTM.LiveList
{
    /// <summary>
    /// Root of the document; XmlSerializer follows member declaration order, so DeviceList is
    /// written before StatusInformation.
    /// </summary>
    [Serializable()]
    [ComVisible(false)] 
    [System.Xml.Serialization.XmlRootAttribute(ElementName="LiveList", Namespace="http://schemas.example/2007/LiveList", IsNullable=false)]
    public class LiveList {
        
        /// <summary>
        /// Public so that XmlSerializer can reach it, and hidden from the editor; code uses the
        /// DeviceList property instead, which never returns null.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(deviceList), ElementName="DeviceList", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public deviceList __DeviceList;
        
        /// <summary>
        /// Same pattern for the status element; with IsNullable false, a null field is left out
        /// rather than written as a nil element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(statusInormation), ElementName="StatusInformation", IsNullable=false)]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        public statusInormation __StatusInformation;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public deviceList DeviceList {
            // Lazy creation: the first get on a new root, or on one read from XML without a
            // DeviceList element, returns an empty list, and after a set to null the next get
            // builds a fresh one.
            get {
                if ((this.__DeviceList == null)) {
                    this.__DeviceList =new deviceList();
                }
                return this.__DeviceList;
            }
            set {
                this.__DeviceList = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public statusInormation StatusInformation {
            // Creates on first read like DeviceList; a new statusInormation already has both
            // Specified flags set, so reading this property is enough for UnCompleteDevices and
            // Status to be written.
            get {
                if ((this.__StatusInformation == null)) {
                    this.__StatusInformation =new statusInormation();
                }
                return this.__StatusInformation;
            }
            set {
                this.__StatusInformation = value;
            }
        }
    }
    
    /// <summary>
    /// Holds the Device elements; because the collection field carries XmlElement, each device is
    /// written as a Device child directly inside DeviceList, without an extra wrapper element.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="deviceList")]
    [ComVisible(false)] 
    public class deviceList {
        
        /// <summary>
        /// The only serialized member of the list; every method below goes through the
        /// DeviceCollection property, so none of them sees a null collection.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(Type=typeof(device), ElementName="Device", IsNullable=false)]
        public deviceCollection __DeviceCollection;
        
        /// <summary>
        /// DispId -4 is the COM enumeration id; GetEnumerator also lets foreach run over a
        /// deviceList by pattern, yielding each device as object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(-4)]
        public System.Collections.IEnumerator GetEnumerator() {
            return this.DeviceCollection.GetEnumerator();
        }
        
        /// <summary>
        /// Returns the argument itself, so a caller can add a new device and keep filling it
        /// afterwards.
        /// </summary>
        public device Add(device obj) {
            return this.DeviceCollection.Add(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public device this[int index] {
            // Index checks come from ArrayList: an index below 0, or one not less than Count,
            // throws ArgumentOutOfRangeException.
            get {
                return this.DeviceCollection[index];
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public int Count {
            get {
                return this.DeviceCollection.Count;
            }
        }
        
        public void Clear() {
            this.DeviceCollection.Clear();
        }
        
        /// <summary>
        /// Looks the device up by index and then removes it by value; if the same instance also
        /// sits at a lower index, that earlier entry is the one removed, though Count still drops
        /// by one.
        /// </summary>
        public device Remove(int index) {
            device obj;
            obj = this.DeviceCollection[index];
            this.DeviceCollection.Remove(obj);
            return obj;
        }
        
        /// <summary>
        /// With an object argument only ArrayList.Remove(object) applies; an object that is not in
        /// the list is ignored without an error.
        /// </summary>
        public void Remove(object obj) {
            this.DeviceCollection.Remove(obj);
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public deviceCollection DeviceCollection {
            // Creates the collection on first use, so Count on a fresh deviceList is 0.
            get {
                if ((this.__DeviceCollection == null)) {
                    this.__DeviceCollection =new deviceCollection();
                }
                return this.__DeviceCollection;
            }
            set {
                this.__DeviceCollection = value;
            }
        }
    }
    
    /// <summary>
    /// One Device element: ID is an attribute and the rest are child elements in field order.
    /// XmlSerializer pairs each Specified field with its value field by name, writes the element
    /// only while the flag is true, and sets the flag when it reads the element back.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="device")]
    [ComVisible(false)] 
    public class device {
        
        /// <summary>
        /// Written as the ID attribute with schema type ID; the constructor starts it as an empty
        /// string, so the attribute is present on a new device.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlAttributeAttribute(AttributeName="ID", DataType="ID")]
        public string __ID;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="NodeAddress", IsNullable=false, DataType="unsignedByte")]
        public byte __NodeAddress;
        
        /// <summary>
        /// Flag for __NodeAddress; the constructor sets it, so NodeAddress is written as 0 even
        /// when never assigned.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __NodeAddressSpecified;
        
        /// <summary>
        /// String elements have no Specified flag: a null value is left out and an empty string is
        /// written as an empty element.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Tag", IsNullable=false, DataType="string")]
        public string __Tag;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceID", IsNullable=false, DataType="string")]
        public string __DeviceID;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ManufacturerID", IsNullable=false, DataType="unsignedInt")]
        public uint __ManufacturerID;
        
        /// <summary>
        /// Stays false until ManufacturerID is assigned, so a device built without identification
        /// data carries no ManufacturerID element.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __ManufacturerIDSpecified;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="ManufacturerName", IsNullable=false, DataType="string")]
        public string __ManufacturerName;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceType", IsNullable=false, DataType="unsignedShort")]
        public ushort __DeviceType;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __DeviceTypeSpecified;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceRevision", IsNullable=false, DataType="unsignedByte")]
        public byte __DeviceRevision;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __DeviceRevisionSpecified;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DDRevision", IsNullable=false, DataType="unsignedByte")]
        public byte __DDRevision;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __DDRevisionSpecified;
        
        /// <summary>
        /// Enum element written by the name of its enum member, and only once the DeviceClass
        /// property has been assigned.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceClass", IsNullable=false)]
        public MineLinDTM.LiveList.DeviceClass __DeviceClass;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __DeviceClassSpecified;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="DeviceName", IsNullable=false, DataType="string")]
        public string __DeviceName;
        
        /// <summary>
        /// The constructor sets __UnCompleteSpecified, so this element is written even when never
        /// assigned, as false.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="UnComplete", IsNullable=false, DataType="boolean")]
        public bool __UnComplete;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __UnCompleteSpecified;
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public string ID {
            get {
                return this.__ID;
            }
            set {
                this.__ID = value;
            }
        }
        
        /// <summary>
        /// The setter stores the value and raises the flag; assigning any value, 0 included, makes
        /// the element appear, and no property lowers the flag again.
        /// </summary>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public byte NodeAddress {
            get {
                return this.__NodeAddress;
            }
            set {
                this.__NodeAddress = value;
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
            // Returns 0 while unassigned; only __ManufacturerIDSpecified tells that apart from an
            // assigned 0.
            get {
                return this.__ManufacturerID;
            }
            set {
                this.__ManufacturerID = value;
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
            // Reading this before assignment gives the enum's zero value, which is not written
            // because its flag is still false.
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
        /// Presets only four members: ID and Tag become empty strings, and the NodeAddress and
        /// UnComplete flags are set. A device serialized untouched therefore has an empty ID
        /// attribute, NodeAddress 0, an empty Tag and UnComplete false, while the other elements
        /// stay out until they are assigned.
        /// </summary>
        public device() {
            this.ID = string.Empty;
            this.__NodeAddressSpecified = true;
            this.Tag = string.Empty;
            this.__UnCompleteSpecified = true;
        }
    }
    
    /// <summary>
    /// Status part of the root; both of its fields are value types, each paired with a Specified
    /// flag.
    /// </summary>
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
    [Serializable()]
    [System.Xml.Serialization.XmlTypeAttribute(TypeName="statusInormation")]
    [ComVisible(false)] 
    public class statusInormation {
        
        /// <summary>
        /// Unsigned count of devices whose data is still incomplete; it cannot go below 0.
        /// </summary>
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="UnCompleteDevices", IsNullable=false, DataType="unsignedInt")]
        public uint __UnCompleteDevices;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __UnCompleteDevicesSpecified;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlElementAttribute(ElementName="Status", IsNullable=false)]
        public MineLinDTM.LiveList.Status __Status;
        
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool __StatusSpecified;
        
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
        
        /// <summary>
        /// Like the other setters, assignment stores the value and marks the element for writing.
        /// </summary>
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
        
        /// <summary>
        /// Sets both flags, so a new instance writes UnCompleteDevices 0 and Status at its default
        /// value before any assignment.
        /// </summary>
        public statusInormation() {
            this.__UnCompleteDevicesSpecified = true;
            this.__StatusSpecified = true;
        }
    }
}
