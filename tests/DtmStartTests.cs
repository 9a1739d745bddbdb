/*
 * Starts the FF communication DTM through its COM-style interfaces in a frame's order: create by
 * ProgId, stream InitNew, Environment, then InitNew with the device type. The tests check that
 * Config is refused and leaves the state RUNNING, and that saved data loads into a new instance.
 * They also check the information, function and documentation documents, parameter round trips and
 * the NI error code mapping. Configured stores the user information through the non-public Config
 * handler and sets CONFIGURED itself.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using Frame;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using MineLinDTM;
using Xunit;

/// <summary>The start of the DTM as the frame does it, through the frame stand-in's container.</summary>
[Collection("nifb")]
public class DtmStartTests
{
	internal static IDtm Start(FrameContainer container)
	{
		// Program supplies the ProgId, system tag and device type document used for every start.
		IDtm dtm = (IDtm)Program.CreateDtm(Program.DtmProgId);
		((UCOMIPersistStreamInit)dtm).InitNew();
		Assert.True(dtm.Environment(Program.SystemTag, container));
		Assert.True(dtm.InitNew(Program.DeviceType(dtm)));
		return dtm;
	}

	/// <summary>
	/// A started DTM brought behind the licence check by the test's own call: the user information
	/// is stored as Config stores it, and the DTM is put into the state a passed check leaves.
	/// </summary>
	internal static CFFDriverMain Configured(FrameContainer container)
	{
		CFFDriverMain dtm = (CFFDriverMain)Start(container);
		// The handler is non-public and is reached by reflection; SetState then gives the
		// CONFIGURED state that the public Config call refuses in the first test.
		typeof(CyleNor.CWBaseDTM).GetMethod("HandleIDtm_Config", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(dtm, new object[] { Program.UserInformation("user", "PlanningEngineer", "project") });
		Assert.True(dtm.SetState(CWBaseDefinitions.FDT_STATE.CONFIGURED));
		return dtm;
	}

	static XmlNamespaceManager Namespaces(XmlDocument doc)
	{
		XmlNamespaceManager ns = new XmlNamespaceManager(doc.NameTable);
		// Prefix x maps to the root's own namespace, since each returned document uses its own
		// schema namespace.
		ns.AddNamespace("x", doc.DocumentElement.NamespaceURI);
		ns.AddNamespace("fdt", "x-schema:FDTDataTypesSchema.xml");
		return ns;
	}

	[Fact]
	public void ConfigIsRefusedAndThePersistentDataLoadsIntoANewInstance()
	{
		StringWriter output = new StringWriter();
		FrameContainer container = new FrameContainer(output, "");
		IDtm dtm = Start(container);
		Assert.Equal(CWBaseDefinitions.FDT_STATE.RUNNING, ((CFFDriverMain)dtm).CurrentState);

		// Refused with a message in the frame's output, and the state stays RUNNING.
		Assert.False(dtm.Config(Program.UserInformation("user", "PlanningEngineer", "project")));
		Assert.Equal(CWBaseDefinitions.FDT_STATE.RUNNING, ((CFFDriverMain)dtm).CurrentState);
		Assert.Contains("You don't have a valid license", output.ToString());

		((UCOMIPersistPropertyBag)dtm).Save(container, true, true);
		// The property bag save writes into the container, and the new instance loads it before
		// Environment is called.
		IDtm loaded = (IDtm)Program.CreateDtm(Program.DtmProgId);
		((UCOMIPersistPropertyBag)loaded).Load(container, null);
		Assert.True(loaded.Environment(Program.SystemTag, container));
		Assert.Equal(CWBaseDefinitions.FDT_STATE.RUNNING, ((CFFDriverMain)loaded).CurrentState);
		Assert.Equal(((CFFDriverMain)dtm).DtmDeviceName, ((CFFDriverMain)loaded).DtmDeviceName);
		// The loaded instance offers channel FFH1 with the path FFCOMM_1/FFH1.
		Assert.Equal("FFCOMM_1/FFH1", ((IDtmChannel)loaded).GetChannels().Item("FFH1").GetChannelPath());
	}

	[Fact]
	public void InformationAndFunctionsDescribeTheFFCommDtm()
	{
		IDtm dtm = Start(new FrameContainer(new StringWriter(), ""));
		XmlDocument info = new XmlDocument();
		info.LoadXml(((IDtmInformation)dtm).GetInformation());
		XmlNamespaceManager ns = Namespaces(info);
		XmlElement version = (XmlElement)info.SelectSingleNode("//x:DtmInfo/fdt:VersionInformation", ns);
		Assert.Equal("FF CommDTM (FDT1.2)", version.GetAttribute("name"));
		Assert.Equal("ZenbeFen GmbH", version.GetAttribute("vendor"));
		// The version attribute is the assembly's four-part version.
		Assert.Equal(typeof(CFFDriverMain).Assembly.GetName().Version.ToString(4), version.GetAttribute("version"));
		Assert.Equal("036D1691-387B-11D4-86E1-00E0987270B9", info.SelectSingleNode("//fdt:BusCategory/@busCategory", ns).Value);
		Assert.Equal(2, info.SelectNodes("//fdt:DtmDeviceType/fdt:SupportedLanguages/fdt:LanguageId", ns).Count);

		XmlDocument functions = new XmlDocument();
		functions.LoadXml(dtm.GetFunctions(""));
		ns = Namespaces(functions);
		Assert.NotNull(functions.SelectSingleNode("//x:StandardFunction[@functionId='31']", ns));
		// A basic DTM offers the live list offline only; the DTM is offline here.
		Assert.Equal("1", functions.SelectSingleNode("//x:Function[@functionId='38']/x:Status/@enabled", ns).Value);
		Assert.Equal("About", functions.SelectSingleNode("//x:Function[@functionId='36']/@label", ns).Value);
		Assert.Equal("Set device address", functions.SelectSingleNode("//x:Function[@functionId='32']/@label", ns).Value);

		// Documentation exists for Configuration (31) and About (36) only.
		foreach (string strId in new[] { "31", "36" })
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(((IDtmDocumentation)dtm).GetDocumentation(Program.FunctionCall(strId)));
			Assert.Equal("FF CommDTM (FDT1.2)", doc.SelectSingleNode("//x:DocumentVariables/x:DocumentVariable[@fdt:name='DeviceType']/@value", Namespaces(doc)).Value);
		}
		// Function 38 has no documentation, so an empty string comes back.
		Assert.Equal("", ((IDtmDocumentation)dtm).GetDocumentation(Program.FunctionCall("38")));
	}

	[Fact]
	public void SetParametersTakesTheNewTagAndRefusesWhatIsNotXml()
	{
		IDtmParameter dtm = Configured(new FrameContainer(new StringWriter(), ""));
		XmlDocument parameters = new XmlDocument();
		parameters.LoadXml(dtm.GetParameters(""));
		((XmlElement)parameters.SelectSingleNode("//x:DtmDevice", Namespaces(parameters))).SetAttribute("tag", "x-schema:FDTDataTypesSchema.xml", "FF-NEW");
		Assert.True(dtm.SetParameters("", parameters.OuterXml));

		parameters.LoadXml(dtm.GetParameters(""));
		Assert.Equal("FF-NEW", parameters.SelectSingleNode("//x:DtmDevice/@fdt:tag", Namespaces(parameters)).Value);
		// Text that is not XML is refused.
		Assert.False(dtm.SetParameters("", "not xml"));
	}

	[Fact]
	public void NIErrorCodesMapToFmsErrorClassAndCode()
	{
		// -8 gives class 8, code 0 and additional code 1, and 0 gives all zeros; -1 and -1000 both
		// give class 8 with code and additional code 0.
		CFFErrorCodeMapping.MappedCommDTM mapped = CFFErrorCodeMapping.ToErrorClassAndCode(-8);
		Assert.Equal(new[] { 8, 0, 1 }, new[] { mapped.errorClass, mapped.errorCode, mapped.additionalCode });
		mapped = CFFErrorCodeMapping.ToErrorClassAndCode(0);
		Assert.Equal(new[] { 0, 0, 0 }, new[] { mapped.errorClass, mapped.errorCode, mapped.additionalCode });
		mapped = CFFErrorCodeMapping.ToErrorClassAndCode(-1);
		Assert.Equal(new[] { 8, 0, 0 }, new[] { mapped.errorClass, mapped.errorCode, mapped.additionalCode });
		mapped = CFFErrorCodeMapping.ToErrorClassAndCode(-1000);
		Assert.Equal(new[] { 8, 0, 0 }, new[] { mapped.errorClass, mapped.errorCode, mapped.additionalCode });
	}
}
