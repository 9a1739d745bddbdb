using System.Diagnostics;
using System.IO;
using MineLinDTM;
using Xunit;

/// <summary>The NI-FBUS stand-in (stubs/nifb) reached through CFFNIFB as CFFController calls it.</summary>
[Collection("nifb")]
public class NifbTests
{
	const string Devices = "interface if-test IF-ID\ndevice 16 HOST IF-ID 1\n"
		+ "device 30 DEV-A ID-A 0\nvfd MIB\nvfd FBAP\nblock RB-A 4 1000\nparam DEV_TYPE 0102\nparam DEV_REV 03\n"
		+ "param DD_REV 04\nparam MANUFAC_ID 00ABCDEF\nblock AI-A 1 1200\nod 1001 0001\nod 1005.1 08\ndesc 1001 03E9\n";

	readonly string _strFile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

	public NifbTests()
	{
		File.WriteAllText(_strFile, Devices + "device 31 DEV-B ID-B 0\n");
		System.Environment.SetEnvironmentVariable("NIFB_DATA", _strFile);
	}

	static int Link(out int session)
	{
		int link;
		Assert.Equal(0, CFFNIFB.nifOpenSession(null, out session));
		Assert.Equal(0, CFFNIFB.nifOpenLink(session, 0, "if-test", 0, out link));
		return link;
	}

	static int Vfd(int link, string pdTag, string vfdTag)
	{
		int pd, vfd;
		Assert.Equal(0, CFFNIFB.nifOpenPhysicalDevice(link, 0, pdTag, out pd));
		Assert.Equal(0, CFFNIFB.nifOpenVfd(pd, vfdTag, out vfd));
		return vfd;
	}

	[Fact]
	public void InterfaceAndDeviceListsWithTheirRevision()
	{
		int session;
		int link = Link(out session);
		CFFNIFB.nifInterfaceInfo_t[] interfaces;
		Assert.Equal(0, CFFNIFB.nifGetInterfaceList(session, out interfaces));
		Assert.Single(interfaces);
		Assert.Equal("if-test", interfaces[0].interfaceName);
		Assert.Equal("IF-ID", interfaces[0].deviceID);

		short revision = 0;
		CFFNIFB.nifDeviceInfo_t[] devices;
		Assert.Equal(0, CFFNIFB.nifGetDeviceList(link, out devices, ref revision));
		Assert.Equal(3, devices.Length);
		Assert.NotEqual(0, devices[0].flags);
		Assert.Equal("DEV-A", devices[1].pdTag);
		Assert.Equal(30, devices[1].nodeAddress);
		Assert.Equal("ID-A", devices[1].deviceID);

		// Asked with the current revision, the list comes back unchanged after about a second.
		short last = revision;
		Stopwatch watch = Stopwatch.StartNew();
		Assert.Equal(0, CFFNIFB.nifGetDeviceList(link, out devices, ref revision));
		Assert.True(watch.ElapsedMilliseconds > 500);
		Assert.Equal(3, devices.Length);
		Assert.Equal(last, revision);

		// A device removed from the file is a new revision.
		File.WriteAllText(_strFile, Devices);
		Assert.Equal(0, CFFNIFB.nifGetDeviceList(link, out devices, ref revision));
		Assert.Equal(2, devices.Length);
		Assert.NotEqual(last, revision);

		Assert.Equal(0, CFFNIFB.nifClose(link));
		Assert.Equal(-1, CFFNIFB.nifGetDeviceList(link, out devices, ref revision));
	}

	[Fact]
	public void ResourceBlockIdentifiesTheDevice()
	{
		int session, pd, block;
		Assert.Equal(0, CFFNIFB.nifOpenPhysicalDevice(Link(out session), 0, "DEV-A", out pd));
		CFFNIFB.nifVFDInfo_t[] vfds;
		Assert.Equal(0, CFFNIFB.nifGetVFDList(pd, out vfds));
		Assert.Equal(new[] { "MIB", "FBAP" }, new[] { vfds[0].vfdTag, vfds[1].vfdTag });

		int mib, fbap;
		Assert.Equal(0, CFFNIFB.nifOpenVfd(pd, "MIB", out mib));
		Assert.Equal(0, CFFNIFB.nifOpenVfd(pd, "FBAP", out fbap));
		CFFNIFB.nifBlockInfo_t[] blocks;
		Assert.Equal(0, CFFNIFB.nifGetBlockList(mib, 4, out blocks));
		Assert.Empty(blocks);
		Assert.Equal(0, CFFNIFB.nifGetBlockList(fbap, 4, out blocks));
		Assert.Single(blocks);
		Assert.Equal("RB-A", blocks[0].fbTag);

		Assert.Equal(0, CFFNIFB.nifOpenBlock(fbap, "RB-A", out block));
		byte[] bytes;
		Assert.Equal(0, CFFNIFB.nifReadObject(block, "DEV_TYPE", out bytes));
		Assert.Equal(new byte[] { 1, 2 }, bytes);
		Assert.Equal(0, CFFNIFB.nifReadObject(block, "MANUFAC_ID", out bytes));
		Assert.Equal(new byte[] { 0, 0xAB, 0xCD, 0xEF }, bytes);
	}

	[Fact]
	public void WrittenObjectIsReadBack()
	{
		int session;
		int vfd = Vfd(Link(out session), "DEV-A", "FBAP");
		string index = CFFNIFB.makeIndex(1001);
		byte[] bytes;
		Assert.Equal(0, CFFNIFB.nifReadObject(vfd, index, out bytes));
		Assert.Equal(new byte[] { 0, 1 }, bytes);
		Assert.Equal(0, CFFNIFB.nifWriteObject(vfd, index, new byte[] { 0x12, 0x34 }));
		Assert.Equal(0, CFFNIFB.nifReadObject(vfd, index, out bytes));
		Assert.Equal(new byte[] { 0x12, 0x34 }, bytes);
		Assert.Equal(0, CFFNIFB.nifReadObject(vfd, CFFNIFB.makeIndexSubindex(1005, 1), out bytes));
		Assert.Equal(new byte[] { 8 }, bytes);
		Assert.Equal(0, CFFNIFB.nifGetObjectDescription(vfd, index, out bytes));
		Assert.Equal(new byte[] { 3, 0xE9 }, bytes);
	}

	[Fact]
	public void UnknownNamesAndClosedDescriptorsGiveTheirErrors()
	{
		int session, pd;
		int link = Link(out session);
		Assert.Equal(-2, CFFNIFB.nifOpenPhysicalDevice(link, 0, "NO-SUCH-TAG", out pd));
		int vfd = Vfd(link, "DEV-A", "FBAP");
		byte[] bytes;
		Assert.Equal(-2, CFFNIFB.nifReadObject(vfd, "ni-fbus:i9999", out bytes));
		Assert.Equal(0, CFFNIFB.nifClose(vfd));
		Assert.Equal(-1, CFFNIFB.nifClose(vfd));
		Assert.Equal(-1, CFFNIFB.nifReadObject(vfd, "ni-fbus:i1001", out bytes));
	}
}
