/*
 * Tests the driver business object and the DTMs built on it. They cover GUI and plain writes with
 * their delegate and observer notices, and the conditions a GUI write needs. They also cover round
 * trips through XML export and import and through resource save and load. The last tests check how
 * Config, a frame that refuses saves and a failing save affect the user level, the data set lock
 * and the storage state. Each test builds its own BO through CreateBO, which adds variables 13 and
 * 14 to the standard set.
 */
using System.Collections;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Xml;
using CWBaseDefinitions;
using CyleNor;
using DorbeDor;
using Frame;
using Jigfdt.COMInterop;
using Jigfdt.Fdt100;
using MineLinDTM;
using Xunit;

/// <summary>
/// Tests in the "nifb" collection do not run in parallel with other tests of that collection.
/// </summary>
[Collection("nifb")]
public class BusinessObjectTests
{
	/// <summary>A frame that refuses every save request and counts the data set locks it holds.</summary>
	class RefusingFrame : FrameContainer, IFdtContainer
	{
		/// <summary>
		/// Net count of LockDataSet minus UnlockDataSet calls, so zero means every lock the DTM
		/// took was given back.
		/// </summary>
		internal int Locks;
		public RefusingFrame() : base(new StringWriter(), "") { }
		bool IFdtContainer.LockDataSet(string systemTag) { Locks++; return true; }
		bool IFdtContainer.UnlockDataSet(string systemTag) { Locks--; return true; }
		/// <summary>
		/// Returning false refuses the save, which drives the path where the DTM must still release
		/// its lock.
		/// </summary>
		bool IFdtContainer.SaveRequest(string systemTag) { return false; }
	}

	/// <summary>A library DTM with the BO below, whose own part of the persistent data cannot be collected.</summary>
	class UnsavableDtm : CWDeviceDTM
	{
		/// <summary>
		/// Builds on the same BO as the other tests, with a comm module given false and no
		/// converter.
		/// </summary>
		public UnsavableDtm() { InitializeComponents(new ExampleDeviceComm(false, null), CreateBO()); }
		protected override void HandleIDtmInformation_GetInformation(ref InformationInfo DtmInfo) { }
		protected override bool CalculateParameters(ref CyleNor.ParameterInfo ParameterInfo) { return true; }
		/// <summary>
		/// Throws while the DTM collects its own persistent data, so the save fails before anything
		/// is written.
		/// </summary>
		protected internal override void Handle_SavePersistentData(ResXResourceWriter xmlres) { throw new IOException("disk full"); }
	}

	/// <summary>
	/// Collects each value passed to OnValueChanged; xUnit makes a new instance per test, so each
	/// test starts with an empty list.
	/// </summary>
	private ArrayList _Values = new ArrayList();

	private void OnValueChanged(object Changed)
	{
		_Values.Add(Changed);
	}

	/// <summary>
	/// The standard driver BO with its communication log, plus NiInterface and NiDefinition as
	/// CFFDriverBO adds them (a persistent byte and a transient string).
	/// </summary>
	private static CStdDriverBO CreateBO()
	{
		CStdDriverBO bo = new CStdDriverBO();
		bo.InitializeDataSet("");
		// Id 13 is a byte starting at 0 and marked PERSISTENT.VALUE, so it is exported and saved.
		bo.AddObject(13, new CWGenericDataType("NiInterface", (byte)0, "", PERSISTENT.VALUE), null);
		// Id 14 is a string marked PERSISTENT.NOTHING, so the round-trip tests expect its empty
		// initial value back, not the value they set.
		bo.AddObject(14, new CWGenericDataType("NiDefinition", "", "", PERSISTENT.NOTHING), null);
		return bo;
	}

	/// <summary>
	/// What IDtm.Config does through CWBaseDTM.
	/// </summary>
	private static void SetUserLevel(CWBaseBusinessObject bo, USERLEVEL level)
	{
		// The method is non-public, so reflection reaches it; a GUI write is refused until a user
		// level is set.
		typeof(CWBaseBusinessObject).GetMethod("SetUserLevel", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bo, new object[] { level });
	}

	[Fact]
	public void AGuiWriteReachesTheDelegatesAndTheObserverAsTheVariablesType()
	{
		CStdDriverBO bo = CreateBO();
		CWGenericDataType data = bo.GetObject(DATASET.OFFLINE, 13);
		ArrayList observed = new ArrayList();
		// The observer ends with 0 then 2, so the value held before the write arrives first and
		// the written value second.
		bo.ObservedObjectChanged += delegate(CWGenericDataType changed) { observed.Add(changed.Value); };
		data.AddValueDelegate(new ValueChanged(OnValueChanged));
		bo.StartObserveValue(DATASET.OFFLINE, 13);
		SetUserLevel(bo, USERLEVEL.USER_LEVEL_PLANNING_ENGINEER);

		// The GUI sends the combo box item's VALUE as an Int32.
		Assert.True(bo.WriteGUIValue(DATASET.OFFLINE, 13, 2));
		// The Int32 2 reaches the delegate as byte 2, converted to the variable's own type.
		Assert.Equal(new object[] { (byte)2 }, _Values.ToArray());
		Assert.Equal(new object[] { (byte)0, (byte)2 }, observed.ToArray());
		
		// Removal by an equal delegate, as CFFDriverBO does.
		data.RemoveValueDelegate(new ValueChanged(OnValueChanged));
		bo.StopObserveValue(DATASET.OFFLINE, 13);
		// After the delegate is removed and observation stopped, a write of 3 reaches neither, so
		// _Values keeps one entry and observed keeps two.
		Assert.True(bo.WriteValue(DATASET.OFFLINE, 13, (byte)3));
		Assert.Single(_Values);
		Assert.Equal(2, observed.Count);
	}

	[Fact]
	public void AGuiWriteNeedsMoreThanAnObserverAnUnlockedDataSetAndAWritableVariable()
	{
		CStdDriverBO bo = CreateBO();
		// Refused before any user level has been set.
		Assert.False(bo.WriteGUIValue(DATASET.OFFLINE, 13, 1));
		SetUserLevel(bo, USERLEVEL.USER_LEVEL_OPERATOR);
		// The level is kept as an int in the BO's own __DDC__FDTUserLevel variable.
		Assert.Equal((int)USERLEVEL.USER_LEVEL_OPERATOR, bo.GetValue(DATASET.OFFLINE, bo.GetIdByName(DATASET.OFFLINE, "__DDC__FDTUserLevel")));

		bo.LockDataset();
		// LockDataset sets __DDC__DATASETLOCKSTATE to 1, and while it is locked a GUI write is
		// refused.
		Assert.Equal(1, bo.GetValue(DATASET.OFFLINE, bo.GetIdByName(DATASET.OFFLINE, "__DDC__DATASETLOCKSTATE")));
		Assert.False(bo.WriteGUIValue(DATASET.OFFLINE, 13, 1));
		bo.UnlockDataset();

		// READONLY handling blocks the write too; with READWRITE, a user level set and the set
		// unlocked, writing 1 succeeds.
		bo.GetObject(DATASET.OFFLINE, 13).Handling = HANDLING.READONLY;
		Assert.False(bo.WriteGUIValue(DATASET.OFFLINE, 13, 1));
		bo.GetObject(DATASET.OFFLINE, 13).Handling = HANDLING.READWRITE;
		Assert.True(bo.WriteGUIValue(DATASET.OFFLINE, 13, 1));
		Assert.Equal((byte)1, bo.GetValue(DATASET.OFFLINE, 13));
	}

	[Fact]
	public void PersistentVariablesSurviveExportAndImport()
	{
		CStdDriverBO bo = CreateBO();
		bo.SetValue(DATASET.OFFLINE, 13, (byte)2);
		// Set only to show that the non-persistent variable does not survive the round trip.
		bo.SetValue(DATASET.OFFLINE, 14, "<ENUM/>");
		// The document ParameterInfo.GetParameterInfo builds around the exported variables.
		XmlDocument xmlDoc = new XmlDocument();
		XmlElement root = xmlDoc.CreateElement("FDT");
		root.SetAttribute("xmlns", "x-schema:DTMParameterSchema.xml");
		root.SetAttribute("xmlns:fdt", "x-schema:FDTDataTypesSchema.xml");
		XmlElement device = xmlDoc.CreateElement("DtmDevice");
		// The tag attribute sits in the FDT data types namespace, as in the document the DTM
		// builds.
		device.SetAttribute("tag", "x-schema:FDTDataTypesSchema.xml", "FF1");
		xmlDoc.AppendChild(root).AppendChild(device);
		Assert.True(bo.ExportVariables(xmlDoc, device, EXPORT.ALL));

		CStdDriverBO copy = CreateBO();
		// XmlSeeker parses the exported text, and a fresh BO takes the values back from it.
		Assert.True(copy.ImportVariables(new XmlSeeker(xmlDoc.InnerXml), EXPORT.ALL));
		Assert.Equal((byte)2, copy.GetValue(DATASET.OFFLINE, 13));
		Assert.Equal("", copy.GetValue(DATASET.OFFLINE, 14));
	}

	[Fact]
	public void PersistentValuesSurviveSaveAndLoad()
	{
		CStdDriverBO bo = CreateBO();
		// As CStdDriverComm.AddLog writes the log; the BO has no online data set.
		int iLogId = bo.GetIdByName(DATASET.ONLINE, CStdDriverBO._cstrVarCommunicationLog);
		Assert.True(bo.WriteValue(DATASET.ONLINE, iLogId, "E failed"));
		bo.SetValue(DATASET.OFFLINE, 13, (byte)2);
		bo.SetValue(DATASET.OFFLINE, 14, "<ENUM/>");
		MemoryStream ms = new MemoryStream();
		ResXResourceWriter writer = new ResXResourceWriter(ms);
		bo.SavePersistentData(writer);
		// Closing the writer writes the resource document into ms, so it must come before ms is
		// read.
		writer.Close();

		Hashtable dict = new Hashtable();
		// Reads a copy of the saved bytes back into the key/value table that LoadPersistentData
		// takes.
		foreach (DictionaryEntry entry in new ResXResourceReader(new MemoryStream(ms.ToArray())))
		{
			dict.Add(entry.Key, entry.Value);
		}
		CStdDriverBO copy = CreateBO();
		copy.LoadPersistentData(dict);
		// The log is persistent and comes back with variable 13, while 14 is empty again.
		Assert.Equal("E failed", copy.GetValue(DATASET.OFFLINE, iLogId));
		Assert.Equal((byte)2, copy.GetValue(DATASET.OFFLINE, 13));
		Assert.Equal("", copy.GetValue(DATASET.OFFLINE, 14));
	}

	[Fact]
	public void ConfigPassesTheFramesUserLevelToTheBusinessObject()
	{
		CFFDriverMain dtm = (CFFDriverMain)DtmStartTests.Start(new FrameContainer(new StringWriter(), ""));
		// What Config does before its licence check, with the level spelled as the FDT schema spells it.
		typeof(CWBaseDTM).GetMethod("HandleIDtm_Config", BindingFlags.Instance | BindingFlags.NonPublic)
			.Invoke(dtm, new object[] { Program.UserInformation("user", "maintenance", "project") });
		CWBaseBusinessObject bo = dtm.BOModule;
		Assert.Equal((int)USERLEVEL.USER_LEVEL_MAINTENENCE, bo.GetValue(DATASET.OFFLINE, bo.GetIdByName(DATASET.OFFLINE, "__DDC__FDTUserLevel")));
	}

	[Fact]
	public void TheDataSetIsUnlockedWhenTheFrameRefusesToSaveIt()
	{
		RefusingFrame frame = new RefusingFrame();
		CFFDriverMain dtm = DtmStartTests.Configured(frame);
		XmlDocument parameters = new XmlDocument();
		parameters.LoadXml(dtm.GetParameters(""));
		((XmlElement)parameters.GetElementsByTagName("DtmDevice")[0]).SetAttribute("tag", "x-schema:FDTDataTypesSchema.xml", "FF-NEW");
		// SetParameters reports success even though the frame refuses to save.
		Assert.True(dtm.SetParameters("", parameters.OuterXml));

		// Neither the DTM nor the frame still holds a lock, so each LockDataSet was matched by an
		// UnlockDataSet.
		Assert.False(dtm.HasDatasetLock);
		Assert.Equal(0, frame.Locks);
	}

	[Fact]
	public void ASaveWhoseDataCannotBeCollectedFailsAndWritesNothing()
	{
		FrameContainer frame = new FrameContainer(new StringWriter(), "");
		UnsavableDtm dtm = new UnsavableDtm();
		((UCOMIPersistStreamInit)dtm).InitNew();
		Assert.True(dtm.Environment("DEV_1", frame));
		Assert.True(dtm.InitNew("<FDT xmlns=\"x-schema:DTMInitSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\">"
			+ "<fdt:DtmDeviceType><fdt:VersionInformation name=\"Test Device\"/></fdt:DtmDeviceType></FDT>"));
		// What the frame holds from an earlier save.
		frame.PersistentData = new byte[] { 1 };
		// The IOException from Handle_SavePersistentData escapes Save, and the frame keeps its
		// earlier byte.
		Assert.Throws<IOException>(() => ((UCOMIPersistPropertyBag)dtm).Save(frame, true, true));
		Assert.Equal(new byte[] { 1 }, frame.PersistentData);

		// The stream is not reached.
		Assert.Throws<IOException>(() => ((UCOMIPersistStreamInit)dtm).Save(null, true));
		// After both failed saves the parameter storage state is still TRANSIENT.
		Assert.Equal(STORAGE_STATE.TRANSIENT, dtm.Parameter.StorageState);
	}
}
