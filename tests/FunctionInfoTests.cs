/*
 * Checks the function and information XML that CWBaseDTM builds from what a subclass adds. TestDtm
 * declares one standard function enabled offline, one user function enabled online and one device
 * type. The tests set the state through the non-public SetState, and Value reads single attributes
 * by XPath with the x, fdt and appId prefixes.
 */
using System;
using System.Xml;
using CWBaseDefinitions;
using CyleNor;
using Jigfdt.Fdt100;
using Xunit;

// FunctionInfo's constructor is internal and takes a CWBaseDTM, so both documents are read the way
// the frame gets them: through the public IDtm/IDtmInformation calls of a DTM.
public class FunctionInfoTests
{
	class TestDtm : CWBaseDTM
	{
		protected override bool CalculateFunctions(ref FunctionInfo FuncInfo)
		{
			FuncInfo.AddStandardFunction(APPLIDS.CONFIGURATION, "", "", 31, STATUS.ENABLED_OFFLINE, "", "", DATASET.OFFLINE);
			// The help text has an ampersand and quotes, which must come back unchanged through
			// XML escaping.
			FuncInfo.AddUserFunction("Live list", "", "Devices & \"tags\"", 38, STATUS.ENABLED_ONLINE, FEATURE.HASGUI, "", "", DATASET.OFFLINE);
			return true;
		}

		protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo)
		{
			DtmInfo.Initialize("Test DTM", "Vendor", DTMACCESS.READWRITE, "1.0.0.0", new DateTime(2012, 3, 5));
			DeviceTypeInfo dev = new DeviceTypeInfo("Test Device", "Vendor", "", "", "", DTMACCESS.READWRITE, "1.0.0.0", new DateTime(2012, 3, 5));
			dev.AddLanguage(LANGUAGE_ID.ENGLISH_US);
			// The HART bus category GUID comes from BaseFunctions and is checked as busCategory
			// below.
			dev.AddBusCategory(BaseFunctions.GetCategoryGUID(BUSCATEGORIES.FDT_HART), "HART", COMMTYPE.REQUIRED);
			DtmInfo.AddDeviceType(dev);
		}

		/// <summary>
		/// Refuses any communication; these tests change the state directly instead.
		/// </summary>
		protected override bool HandleIDtm_SetCommunication(IFdtCommunication communication) { return false; }

		protected override bool CalculateParameters(ref ParameterInfo ParameterInfo) { return false; }
	}

	static void SetState(CWBaseDTM dtm, FDT_STATE state)
	{
		typeof(CWBaseDTM).GetMethod("SetState", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(dtm, new object[] { state });
	}

	static string Value(string xml, string xpath)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xml);
		XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
		ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
		ns.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
		ns.AddNamespace("appId", "x-schema:FDTApplicationIdSchema.xml");
		XmlNode node = doc.SelectSingleNode(xpath, ns);
		// Returns null when the XPath matches nothing, so a missing attribute fails an Equal
		// assert rather than throwing.
		return node == null ? null : node.Value;
	}

	const string F31 = "/x:FDT/x:Functions/x:StandardFunction[@functionId='31']";
	const string F38 = "/x:FDT/x:Functions/x:Function[@functionId='38']";

	[Fact]
	public void FunctionsAreEnabledByTheCommunicationState()
	{
		TestDtm dtm = new TestDtm();
		// In RUNNING the offline function 31 is enabled and the online function 38 is not.
		SetState(dtm, FDT_STATE.RUNNING);

		string xml = dtm.GetFunctions("");
		Assert.Equal("fdtConfiguration", Value(xml, F31 + "/appId:ApplicationId/@applicationId"));
		Assert.Equal("Live list", Value(xml, F38 + "/@label"));
		Assert.Equal("Devices & \"tags\"", Value(xml, F38 + "/@help"));
		Assert.Equal("1", Value(xml, F38 + "/@hasGUI"));
		Assert.Equal("1", Value(xml, F31 + "/x:Status/@enabled"));
		Assert.Equal("0", Value(xml, F38 + "/x:Status/@enabled"));

		// Entering COMMUNICATIONSET gives the DTM its communication: online functions are enabled.
		SetState(dtm, FDT_STATE.COMMUNICATIONSET);
		// The enables swap: 31 off and 38 on.
		xml = dtm.GetFunctions("");
		Assert.Equal("0", Value(xml, F31 + "/x:Status/@enabled"));
		Assert.Equal("1", Value(xml, F38 + "/x:Status/@enabled"));
	}

	[Fact]
	public void InformationDescribesTheDtmAndItsDeviceType()
	{
		TestDtm dtm = new TestDtm();
		SetState(dtm, FDT_STATE.RUNNING);

		string xml = dtm.GetInformation();
		const string dev = "/x:FDT/x:DtmInfo/x:DtmDeviceTypes/fdt:DtmDeviceType";
		Assert.Equal("Test DTM", Value(xml, "/x:FDT/x:DtmInfo/fdt:VersionInformation/@name"));
		Assert.Equal("Test Device", Value(xml, dev + "/fdt:VersionInformation/@name"));
		Assert.Equal("2012-03-05", Value(xml, dev + "/fdt:VersionInformation/@date"));
		// DTMACCESS.READWRITE shows up as readAccess 1.
		Assert.Equal("1", Value(xml, dev + "/@readAccess"));
		// LANGUAGE_ID.ENGLISH_US is written as the language id 1033.
		Assert.Equal("1033", Value(xml, dev + "/fdt:SupportedLanguages/fdt:LanguageId/@languageId"));
		Assert.Equal("036D1498-387B-11D4-86E1-00E0987270B9", Value(xml, dev + "/fdt:BusCategories/fdt:BusCategory/@busCategory"));
		Assert.Equal("required", Value(xml, dev + "/fdt:BusCategories/fdt:BusCategory/fdt:CommunicationTypeEntry/@communicationType"));
	}
}
