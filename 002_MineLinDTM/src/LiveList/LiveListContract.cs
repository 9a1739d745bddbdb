/*
 * Declares the data passed around by a live-list scan and the enumerations used in its XML.
 * ScanDeviceInfo holds one found device: its node id, type, tag, device id, an ArrayList of VFD
 * identifications and its data-link address. vfdIdentification carries the revision, type,
 * manufacturer and tag values of one VFD. DelegateLiveList hands over a whole scan result as an
 * ArrayList. DeviceClass and Status are serializable and carry XmlEnum names, and Declarations
 * only holds the schema namespace constant.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Collections;

namespace MineLinDTM.LiveList
{

  /// <summary>
  /// ArrayList is untyped, so receivers must cast each element themselves.
  /// </summary>
  internal delegate void DelegateLiveList(ArrayList scanlist);

	internal struct DataLinkAddress
	{
		internal ushort nodeId;
		internal ushort linkId;
		internal ushort selector;
	}
	
	/// <summary>
	/// Being a struct, assigning it copies the fields, but vfdIdentifications is a reference, so
	/// the copies share one list.
	/// </summary>
	internal struct ScanDeviceInfo
	{
		internal ushort nodeId;
		internal string deviceType;
		internal string tag;
		internal string devID;
		internal ArrayList vfdIdentifications;
		internal DataLinkAddress dataLinkAddress;
	} 

	internal struct vfdIdentification
	{
		internal ushort nodeId;
		internal byte ddRevision;
		internal byte deviceRevision;
		internal ushort devType;
		internal uint manufacturerId;
		internal string vfdTag;
	} 

	[ComVisible(false)]
	public struct Declarations
	{
		#region public constants
		public const string SchemaVersion = @"http://www.zenbefen.biz/2007/LiveList";
		#endregion
	}

	/// <summary>
	/// Numeric values follow declaration order from 0, so flow is 0 and dtmSpecific, the 17th
	/// member, is 16. XmlEnum supplies the text written to XML, which here matches each member
	/// name.
	/// </summary>
	[ComVisible(false)]
	[Serializable()]
	public enum DeviceClass
	{
		//order has to be conform to the schema !!! Do not sort the list
		
		[System.Xml.Serialization.XmlEnumAttribute("flow")]
			flow,
		
		[System.Xml.Serialization.XmlEnumAttribute("level")]
			level,
		
		[System.Xml.Serialization.XmlEnumAttribute("pressure")]
			pressure,
		
		[System.Xml.Serialization.XmlEnumAttribute("temperature")]
			temperature,
		
		[System.Xml.Serialization.XmlEnumAttribute("valve")]
			valve,
		
		[System.Xml.Serialization.XmlEnumAttribute("positioner")]
			positioner,
		
		[System.Xml.Serialization.XmlEnumAttribute("actuator")]
			actuator,
		
		[System.Xml.Serialization.XmlEnumAttribute("nc_rc")]
			nc_rc,
		
		[System.Xml.Serialization.XmlEnumAttribute("encoder")]
			encoder,
		
		[System.Xml.Serialization.XmlEnumAttribute("speedDrive")]
			speedDrive,
		
		[System.Xml.Serialization.XmlEnumAttribute("hmi")]
			hmi,
		
		[System.Xml.Serialization.XmlEnumAttribute("analogInput")]
			analogInput,
		
		[System.Xml.Serialization.XmlEnumAttribute("analogOutput")]
			analogOutput,
		
		[System.Xml.Serialization.XmlEnumAttribute("digitalInput")]
			digitalInput,
		
		[System.Xml.Serialization.XmlEnumAttribute("digitalOutput")]
			digitalOutput,
		
		[System.Xml.Serialization.XmlEnumAttribute("electrochemicalAnalyser")]
			electrochemicalAnalyser,
		
		[System.Xml.Serialization.XmlEnumAttribute("dtmSpecific")]
			dtmSpecific,
	}
	
	/// <summary>
	/// XmlSerializer reads and writes the XmlEnum text, not the member name, so renaming unkown in
	/// code would keep the XML value unkown. The @ lets the keyword new serve as a member name
	/// while the XML still reads new.
	/// </summary>
	[ComVisible(false)]
		[Serializable()]
		public enum Status
	{
		
		[System.Xml.Serialization.XmlEnumAttribute("update")]
			update,
		
		[System.Xml.Serialization.XmlEnumAttribute("new")]
			@new,
		
		[System.Xml.Serialization.XmlEnumAttribute("unkown")]
			unkown,
	}
}
