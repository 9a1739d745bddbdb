/*
 * Wraps the FDT topology interface of a container so a DTM can create, delete, move and look up
 * child and parent DTMs by system tag. If the container does not implement IFdtTopology, every
 * call guarded by _FdtTopology returns its empty default. Parent and child queries return XML,
 * which is read here with namespace-qualified XPath. DTMs obtained through GetDtmForSystemTag are
 * shared per tag in a reference-counted table locked on its SyncRoot. Each of those calls must be
 * paired with ReleaseDtmForSystemTag, and Release empties the table at teardown.
 */
using System;
using System.Xml;
using System.Collections;
using CWBaseDefinitions;

namespace CyleNor
{
	public class PacTopology
	{
		// Member variables
		Jigfdt.Fdt100.IFdtTopology _FdtTopology;
		CWBaseDTM _DTMModule;
		/// <summary>
		/// Maps system tag strings to LinkedDTM entries, each holding the shared DTM and its
		/// reference count; every read and write happens under SyncRoot.
		/// </summary>
		Hashtable _LinkedDTMs;

		internal PacTopology(CWBaseDTM DTMModule, Jigfdt.Fdt100.IFdtContainer pContainer)
		{
			if (pContainer is Jigfdt.Fdt100.IFdtTopology)
			{
				_FdtTopology = (Jigfdt.Fdt100.IFdtTopology)pContainer;
			}
			_DTMModule = DTMModule;
			_LinkedDTMs = new Hashtable();
		}

		/// <summary>
		/// Releases each DTM still in the table once through the module's Topology object, whatever
		/// its reference count, then nulls every reference the instance holds.
		/// </summary>
		internal void Release()
		{
			Hashtable LinkedDTMList;
			lock(_LinkedDTMs.SyncRoot)
			{
				// The loop enumerates a clone, so any entries removed from _LinkedDTMs while
				// releasing do not disturb the enumeration.
				LinkedDTMList = (Hashtable)_LinkedDTMs.Clone();
				foreach (DictionaryEntry de in LinkedDTMList)
				{
					LinkedDTM CurLinkedDTM = (LinkedDTM)de.Value;
					try
					{
						_DTMModule.Topology.ReleaseDtmForSystemTag((string)de.Key);
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
					}
					CurLinkedDTM.DTM = null;
				}
				LinkedDTMList.Clear();
				LinkedDTMList = null;

				_LinkedDTMs.Clear();
				_LinkedDTMs = null;
			}
			_FdtTopology = null;
			_DTMModule = null;
		}


		#region interface functions
		// ****************************************************************************
		// interface functions
		// ****************************************************************************
		public string CreateChild(DeviceTypeInfo devInfo, string ChannelPath)
		{
			string SystemTag = "";
			if (_FdtTopology != null)
			{
				try
				{
					// create device information document
					XmlDocument devInfoDoc = new XmlDocument();
					// The document gets an XML declaration and an FDT root carrying the
					// DTMInitSchema, FDT data type and DTM information namespaces; devInfo appends
					// the device type details under that root, and the serialized text goes to the
					// topology.
					XmlDeclaration devInfoDeclaration = devInfoDoc.CreateXmlDeclaration("1.0", "", "");
					devInfoDoc.AppendChild(devInfoDeclaration);
					XmlElement RootNode = devInfoDoc.CreateElement("FDT");
					RootNode.SetAttribute("xmlns", "x-schema:DTMInitSchema.xml");
					RootNode.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
					RootNode.SetAttribute("xmlns:dtminfo", "x-schema:DTMInformationSchema.xml");
					XmlElement FDTNode = (XmlElement)devInfoDoc.AppendChild(RootNode);

					// get child dtm information form device information class
					devInfo.GetDeviceTypeInfo(devInfoDoc, FDTNode);
					// create child
					SystemTag = _FdtTopology.CreateChild(devInfoDoc.InnerXml, ChannelPath);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);
				}
			}
			// The new child's system tag, or an empty string when there is no topology or creation
			// threw.
			return(SystemTag);
		}

		public string CreateChild(string devInfo, string ChannelPath)
		{
			string SystemTag = "";
			if (_FdtTopology != null)
			{
				try
				{
					// create child
					SystemTag = _FdtTopology.CreateChild(devInfo, ChannelPath);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);
				}
			}
			return(SystemTag);
		}

		public bool DeleteChild(string DTMSystemTag, string ChannelPath)
		{
			bool Success = false;
			if (_FdtTopology != null)
			{
				try
				{
					// An exception from the topology leaves the result false.
					Success = _FdtTopology.DeleteChild(DTMSystemTag, ChannelPath);
				}
				catch(Exception e)
				{
					string msg = e.Message;
				}
			}
			return(Success);
		}

		public bool MoveChild(string SystemTag, string DestinationPath)
		{
			bool Success = false;
			if (_FdtTopology != null)
			{
				try
				{
					Success = _FdtTopology.MoveChild(SystemTag, DestinationPath);
				}
				catch(Exception e)
				{
					string msg = e.Message;
				}
			}
			return(Success);
		}

		/// <summary>
		/// Success only means the topology answered with a non-null string; PrimaryParent keeps its
		/// passed value when neither lookup finds a tag.
		/// </summary>
		public bool GetParentNodes(string SystemTag, ref string PrimaryParent, ref string[] SystemTagList)
		{
			bool success = false;
			string TagsString = null;
			if (_FdtTopology != null)
			{
				try
				{
					TagsString = _FdtTopology.GetParentNodes(SystemTag);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
				}
				if (TagsString != null)
				{
					success = true;
					XmlSeeker XmlData = new XmlSeeker(TagsString);
					// An explicitly marked primary parent is preferred; otherwise the first tag of
					// the parent list is taken, since XPath positions start at 1.
					System.Xml.XmlNode myNode = XmlData.SelectSingleNode("//x:FDT/x:DtmParentList/x:DtmPrimaryParentSystemTag/@systemTag");
					if (myNode != null)
					{
						PrimaryParent = myNode.Value;
					}
					else
					{
						myNode = XmlData.SelectSingleNode("//x:FDT/x:DtmParentList/x:DtmSystemTagList/x:DtmSystemTag[1]/@systemTag");
						if (myNode != null)
						{
							PrimaryParent = myNode.Value;
						}
					}
				}
			}
			return(success);
		}

		public bool GetChildNodes(string SystemTag, string ChannelPath, ref string[] SystemTagList)
		{
			bool success = false;
			string TagsString = null;
			if (_FdtTopology != null)
			{
				try
				{
					TagsString = _FdtTopology.GetChildNodes(SystemTag, ChannelPath);
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
				}
				if (TagsString != null)
				{
					// fill list etc.
					success = true;
					// Parsing runs outside the try block, so malformed response XML throws an
					// XmlException to the caller.
					XmlDocument doc = new XmlDocument();
					doc.LoadXml(TagsString);

					XmlNamespaceManager XmlNsMngr = new XmlNamespaceManager(doc.NameTable);
					BaseFunctions.InitializeXMLNSManager(ref XmlNsMngr, doc.DocumentElement);
				
					XmlNodeList nlDtm = doc.SelectNodes("//x:FDT/x:DtmChildList/x:DtmSystemTagList/x:DtmSystemTag", XmlNsMngr);
					// The array is sized to the match count and filled in document order. For
					// example, three DtmSystemTag elements give a three-entry array, and an
					// element without systemTag contributes an empty string.
					SystemTagList = new string[nlDtm.Count];
					int index = 0;
					foreach(XmlElement ele in nlDtm)
					{
						SystemTagList[index] = ele.GetAttribute("systemTag");
						index++;
					}
				}
			}
			return(success);
		}

		/// <summary>
		/// Returns the shared DTM for a tag, creating its table entry on first use; each non-null
		/// result adds one reference that ReleaseDtmForSystemTag must later remove. Returns null
		/// when there is no topology or the fetch fails.
		/// </summary>
		public Jigfdt.Fdt100.IDtm GetDtmForSystemTag(string systemTag)
		{
			Jigfdt.Fdt100.IDtm newDTM = null;
			if (_FdtTopology != null)
			{
				lock(_LinkedDTMs.SyncRoot)
				{
					if (_LinkedDTMs.Contains(systemTag))
					{
						LinkedDTM CurLinkedDTM = (LinkedDTM)_LinkedDTMs[systemTag];
						CurLinkedDTM.ReferenceCount ++;
						newDTM = CurLinkedDTM.DTM;
					}
				}
				// The topology fetch runs outside the lock so a slow call does not block other
				// callers; the table is checked again afterwards because another thread may have
				// linked the same tag in between.
				if (newDTM == null)
				{
					// retrieve requested dtm
					try
					{
						newDTM = _FdtTopology.GetDtmForSystemTag(systemTag);
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
					}
					if (newDTM != null)
					{
						lock(_LinkedDTMs.SyncRoot)
						{
							if (_LinkedDTMs.Contains(systemTag))
							{
								// already mounted in the meantime by another thread
								// -> release just created dtm instance
								try
								{
									_FdtTopology.ReleaseDtmForSystemTag(systemTag);
								}
								catch(Exception e)
								{
									_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
								}
								// -> apply to refcount of already existing instance
								LinkedDTM CurLinkedDTM = (LinkedDTM)_LinkedDTMs[systemTag];
								// Another thread linked this tag during the fetch, so the instance
								// that thread stored is shared and returned.
								CurLinkedDTM.ReferenceCount++;
								newDTM = CurLinkedDTM.DTM;
							}
							else
							{
								// A new entry starts with a reference count of 1 for this caller.
								_LinkedDTMs.Add(systemTag, new LinkedDTM(newDTM));
							}
						}
					}
				}
			}
			return(newDTM);
		}

		/// <summary>
		/// Tags not in the table return false without touching the topology. Example: a count of 2
		/// drops to 1 and returns true; the next call finds 1, releases the DTM at the topology,
		/// removes the entry and returns the topology's result, or false if the release threw.
		/// </summary>
		public bool ReleaseDtmForSystemTag(string systemTag)
		{
			bool bRet = false;
			if (_FdtTopology != null)
			{
				lock(_LinkedDTMs.SyncRoot)
				{
					if (_LinkedDTMs.Contains(systemTag))
					{
						LinkedDTM CurLinkedDTM = (LinkedDTM)_LinkedDTMs[systemTag];
						if (CurLinkedDTM.ReferenceCount == 1)
						{
							// last instance -> release dtm
							try
							{
								bRet = _FdtTopology.ReleaseDtmForSystemTag(systemTag);
							}
							catch(Exception e)
							{
								_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
							}
							CurLinkedDTM.DTM = null;
							_LinkedDTMs.Remove(systemTag);
						}
						else
						{
							// not the last instance -> just decrement refcount
							CurLinkedDTM.ReferenceCount--;
							bRet = true;
						}
					}
				}
			}
			return(bRet);
		}

		/// <summary>
		/// Finds this DTM's primary parent by its own system tag; an empty tag means no parent was
		/// found, and the result is then false.
		/// </summary>
		public bool DTMParentSupportsProtocol(string strProtocolId, bool bAsSupported)
		{
			bool bRet = false;

			string strPrimaryParentSystemTag = "";
			string[] strSystemTagList = null;

			GetParentNodes(_DTMModule.SystemTag, ref strPrimaryParentSystemTag, ref strSystemTagList);
			if(strPrimaryParentSystemTag!="")
			{
				bRet = DTMSupportsProtocol(strPrimaryParentSystemTag, strProtocolId, bAsSupported);
			}

			return(bRet);
		}

		/// <summary>
		/// Fetches the DTM directly from the topology, bypassing the reference table, and releases
		/// it again after reading its FDT parameters. A bus category matches when its busCategory
		/// equals strProtocolId, ignoring case.
		/// </summary>
		public bool DTMSupportsProtocol(string strDtmSystemTag, string strProtocolId, bool bAsSupported)
		{
			bool bRet = false;
			if (_FdtTopology != null)
			{
				Jigfdt.Fdt100.IDtmParameter dp = null;
				try
				{
					Jigfdt.Fdt100.IDtm DevDtm = _FdtTopology.GetDtmForSystemTag(strDtmSystemTag);
					if (DevDtm is Jigfdt.Fdt100.IDtmParameter)
					{
						dp = (Jigfdt.Fdt100.IDtmParameter) DevDtm;
					}
				}
				catch(Exception e)
				{
					_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
				}
				if (dp != null)
				{
					try
					{
						XmlSeeker xmldata = new XmlSeeker(dp.GetParameters("FDT"));
						XmlNodeList bc = xmldata.SelectNodes("//x:FDT/fdt:DtmDeviceType/fdt:BusCategories/fdt:BusCategory");
						strProtocolId = strProtocolId.ToUpper();
						foreach (System.Xml.XmlNode node in bc)
						{
							System.Xml.XmlNode att = node.Attributes.GetNamedItem("busCategory");
							// Reads the communicationType of the first CommunicationTypeEntry
							// under the bus category that has this busCategory value; it may be
							// absent.
							System.Xml.XmlNode comType = xmldata.SelectSingleNode("//x:FDT/fdt:DtmDeviceType/fdt:BusCategories/fdt:BusCategory[@busCategory='"+att.InnerText+"']/fdt:CommunicationTypeEntry/@communicationType");
							if (att.Value.ToUpper() == strProtocolId)
							{
								if (comType != null)
								{
									// With bAsSupported true only "supported" counts, and with
									// false only "required"; any other value moves on to the next
									// category and keeps any true already set. Example:
									// bAsSupported false with "supported" is skipped.
									if (!((bAsSupported) && (comType.Value == "supported")) && !((!bAsSupported) && (comType.Value == "required")))
									{
										continue;
									}
									bRet = true;
									break;
								}
								else
								{
									// A matching category without a communication type counts as
									// support, and the loop goes on over the remaining categories.
									bRet = true;
								}
							}
						}
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
					}
					try
					{
						_FdtTopology.ReleaseDtmForSystemTag(strDtmSystemTag);
					}
					catch(Exception e)
					{
						_DTMModule.Tracer.Exception(TRACE_MODULE.GENERICBASE, e);
					}
				}
			}
			return(bRet);
		}

		public string GetDtmInfoList()
		{
			string DTMInfoList = "";
			try
			{
				DTMInfoList = _FdtTopology.GetDtmInfoList();
			}
			catch(Exception e)
			{
				_DTMModule.Tracer.Exception(TRACE_MODULE.FDT, e);
			}
			return(DTMInfoList);
		}
#endregion

		// ****************************************************************************
		// helper class 
		// ****************************************************************************
		private class LinkedDTM
		{
			private int _iReferenceCount;
			private Jigfdt.Fdt100.IDtm _pDTM;

			public int ReferenceCount
			{
				get
				{
					return _iReferenceCount;
				}
				set
				{
					_iReferenceCount = value;
				}
			}

			public Jigfdt.Fdt100.IDtm DTM
			{
				get
				{
					return _pDTM;
				}
				set
				{
					_pDTM = value;
				}
			}

			public LinkedDTM(Jigfdt.Fdt100.IDtm pDTM)
			{
				_iReferenceCount = 1;
				_pDTM = pDTM;
			}
		}
	}
}
