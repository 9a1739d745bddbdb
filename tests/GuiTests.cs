/*
 * Opens function windows of a configured DTM with Program.Open, finds their controls by walking
 * the control tree or by reading non-public fields, and drives them through the offline dataset of
 * the business object. Values are written either on this thread or on a short-lived second thread.
 * Each test then pumps window messages with Until until the window shows the change, so every
 * check of a control runs on the thread that owns it. Each test gets its own container and DTM
 * from the constructor and closes its form at the end.
 */
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CWBaseDefinitions;
using Frame;
using Jigfdt.Fdt100;
using MineLinDTM;
using MineLinDTM.LiveList;
using Xunit;

/// <summary>
/// The user interfaces of the functions, opened by the frame stand-in as the frame does on this
/// (the UI) thread, for a DTM behind the licence check, and fed through its business object.
/// </summary>
[Collection("nifb")]
public class GuiTests
{
	/// <summary>
	/// Language document for NiDefinition with one English entry, NiInterface. The {0} takes the
	/// ENUM elements, so an empty argument gives an entry with a label and no choices, which is
	/// what the empty-list test uses.
	/// </summary>
	const string Interfaces = "<?xml version=\"1.0\"?><LANGUAGES><LANG ID=\"en\" DEFAULT=\"1\"><ID NAME=\"NiInterface\"><LABEL>NI Interface</LABEL>{0}</ID></LANG></LANGUAGES>";

	/// <summary>
	/// The container's output goes to a StringWriter that no test reads. xUnit builds a new
	/// instance of this class, and so a new container and DTM, for every test.
	/// </summary>
	readonly FrameContainer _Container = new FrameContainer(new StringWriter(), "");
	readonly CFFDriverMain _Dtm;

	public GuiTests()
	{
		// A control touched from another thread than its own fails.
		Control.CheckForIllegalCrossThreadCalls = true;
		// The classes of collection nifb are not run in parallel by xUnit, so each DTM built here
		// runs alone.
		_Dtm = DtmStartTests.Configured(_Container);
	}

	/// <summary>Pumps this thread's window messages until the condition holds, 10 s at most.</summary>
	static void Until(Func<bool> condition)
	{
		// Uses a wall-clock deadline. The condition is checked before the first wait, so a
		// condition that already holds returns without pumping.
		DateTime end = DateTime.Now.AddSeconds(10);
		while (!condition())
		{
			// Fails the test rather than looping forever once 10 s have passed.
			Assert.True(DateTime.Now < end, "timed out");
			// Processes the queued window messages, so work marshalled to this thread from other
			// threads, and timer ticks, can reach the controls.
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	/// <summary>
	/// Starts a plain thread and joins it, so the write has returned before the test goes on. Any
	/// window update it causes must still be waited for with Until.
	/// </summary>
	static void OnOtherThread(ThreadStart action)
	{
		Thread thread = new Thread(action);
		thread.Start();
		thread.Join();
	}

	/// <summary>
	/// Reads a non-public instance field by name on the runtime type. Private fields declared only
	/// on a base class are not found this way. A missing name makes GetField return null, so
	/// GetValue then throws a NullReferenceException.
	/// </summary>
	static T Field<T>(object control, string strName)
	{
		return (T)control.GetType().GetField(strName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(control);
	}

	/// <summary>The first control below the parent, in depth, that matches.</summary>
	static T Find<T>(Control parent, Func<T, bool> match) where T : Control
	{
		// Searches depth first. A matching child is returned before its own children are looked
		// at, and a child that does not match has its whole subtree searched before the next
		// sibling.
		foreach (Control control in parent.Controls)
		{
			T found = control is T && match((T)control) ? (T)control : Find(control, match);
			if (found != null)
			{
				return found;
			}
		}
		// Returns null when no control below the parent matches; the parent itself is never
		// tested.
		return null;
	}

	object Value(CFFDriverBO.enumVariable variable)
	{
		return _Dtm.BOModule.GetValue(DATASET.OFFLINE, (int)variable);
	}

	void SetValue(CFFDriverBO.enumVariable variable, object value)
	{
		// Asserts that the business object accepted the write. When this runs inside
		// OnOtherThread, the assert is thrown on that thread.
		Assert.True(_Dtm.BOModule.SetValue(DATASET.OFFLINE, (int)variable, value));
	}

	/// <summary>
	/// Builds a live-list device whose DeviceID is derived from the tag, e.g. PT-101 gives
	/// ID-PT-101. bUnComplete sets its UnComplete flag, which the status bar counts as an
	/// incomplete device.
	/// </summary>
	static device Device(byte address, string strTag, bool bUnComplete)
	{
		device dev = new device();
		dev.NodeAddress = address;
		dev.Tag = strTag;
		dev.DeviceID = "ID-" + strTag;
		dev.UnComplete = bUnComplete;
		return dev;
	}

	/// <summary>
	/// Serializes a live list with the given devices and status into the XML string that variable
	/// LiveList is written with.
	/// </summary>
	static string LiveListXml(Status status, params device[] devices)
	{
		MineLinDTM.LiveList.LiveList liveList = new MineLinDTM.LiveList.LiveList();
		foreach (device dev in devices)
		{
			liveList.DeviceList.Add(dev);
		}
		liveList.StatusInformation.Status = status;
		StringWriter writer = new StringWriter();
		new LiveListXmlSerializer().Serialize(writer, liveList);
		return writer.ToString();
	}

	/// <summary>
	/// Gives one row per item as address, tag and image index, e.g. "17 PT-101 1". The items are
	/// copied to an object array because Array.ConvertAll needs one.
	/// </summary>
	static string[] Rows(ListView list)
	{
		return Array.ConvertAll(new ArrayList(list.Items).ToArray(), item =>
			((ListViewItem)item).Text + " " + ((ListViewItem)item).SubItems[1].Text + " " + ((ListViewItem)item).ImageIndex);
	}

	[Fact]
	public void TheLiveListShowsTheDevicesOfVariable22AndKeepsAGoneDeviceAsUnavailable()
	{
		// The first control of the form holds the device list and the status bar as non-public
		// fields.
		Form form = Program.Open(_Dtm, "38");
		ListView list = Field<ListView>(form.Controls[0], "DeviceList");
		// The status text is read from the first label found in the status bar.
		Label status = Find<Label>(Field<Control>(form.Controls[0], "llcStatusBAR1"), label => true);

		// Written from another thread, as the live-list thread does.
		OnOtherThread(() => SetValue(CFFDriverBO.enumVariable.LiveList,
			LiveListXml(Status.@new, Device(248, "TT-248", false), Device(17, "PT-101", false), Device(30, "NEW-30", true))));
		// The rows come out ordered by address (17, 30, 248), not in the order written. A text
		// sort would put 248 before 30.
		Until(() => list.Items.Count == 3);
		// Active, not yet read, and at a temporary address.
		Assert.Equal(new[] { "17 PT-101 1", "30 NEW-30 0", "248 TT-248 2" }, Rows(list));
		// Only NEW-30 has UnComplete set, hence a count of 1.
		Assert.Equal("Update DynamicLivelist(TM) ( 1 incomplete devices)", status.Text);

		// Selecting address 17 shows its details; the label gives the address in decimal and in
		// hex, since 17 is 0x11.
		list.Items[0].Selected = true;
		Until(() => Find<Label>(form, label => label.Text == "17 ( 0x11 )") != null);
		Assert.NotNull(Find<Label>(form, label => label.Text == "Active Device"));

		OnOtherThread(() => SetValue(CFFDriverBO.enumVariable.LiveList, LiveListXml(Status.@new, Device(17, "PT-101", false))));
		Until(() => list.Items.Count == 2);
		// The complete device that went stays as unavailable; the incomplete one is dropped.
		Assert.Equal(new[] { "17 PT-101 1", "248 TT-248 3" }, Rows(list));
		// With no incomplete device left, the status reads up-to-date.
		Assert.Equal("The DynamicLivelist(TM) is up-to-date", status.Text);

		// The unavailable device comes back; an update then names only the device it completes.
		SetValue(CFFDriverBO.enumVariable.LiveList, LiveListXml(Status.@new, Device(17, "PT-101", false),
			Device(248, "TT-248", false), Device(40, "NEW-40", true), Device(41, "NEW-41", true)));
		// This write happens on this thread, so the update shows only while Until pumps messages.
		// NEW-40 and NEW-41 are both incomplete, which gives the count of 2.
		Until(() => status.Text == "Update DynamicLivelist(TM) ( 2 incomplete devices)");
		// TT-248 is back at image index 2, the same as when it was first seen.
		Assert.Equal(new[] { "17 PT-101 1", "40 NEW-40 0", "41 NEW-41 0", "248 TT-248 2" }, Rows(list));
		// A status update that names one device changes only that entry: NEW-40 turns complete
		// (image 1), and NEW-41 and the others keep their rows.
		SetValue(CFFDriverBO.enumVariable.LiveList, LiveListXml(Status.update, Device(40, "NEW-40", false)));
		// Waits for any change of the status text, since the exact new text is not checked.
		Until(() => status.Text != "Update DynamicLivelist(TM) ( 2 incomplete devices)");
		Assert.Equal(new[] { "17 PT-101 1", "40 NEW-40 1", "41 NEW-41 0", "248 TT-248 2" }, Rows(list));

		// Closed while a device is still being read: the status animation ends with it.
		Control module = form.Controls[0];
		form.Close();
		// The module's _updateTimer must be off once the form is closed, even though NEW-41 is
		// still incomplete.
		Assert.False(Field<System.Windows.Forms.Timer>(module, "_updateTimer").Enabled);
	}

	[Fact]
	public void ConfigurationListsTheInterfacesOfNiDefinitionAndWritesTheChosenOne()
	{
		Form form = Program.Open(_Dtm, "31");
		// The combo box is the inner Combo field of the first PrisaLio.ComboBox in the form.
		System.Windows.Forms.ComboBox combo = Field<System.Windows.Forms.ComboBox>(Find<PrisaLio.ComboBox>(form, box => true), "Combo");
		// Offers two choices: if-a with value 0 and if-b with value 1.
		SetValue(CFFDriverBO.enumVariable.NiDefinition, string.Format(Interfaces,
			"<ENUM INDEX=\"0\" VALUE=\"0\">if-a</ENUM><ENUM INDEX=\"1\" VALUE=\"1\">if-b</ENUM>"));
		Until(() => combo.Items.Count == 2);
		Assert.Equal(new object[] { "if-a", "if-b" }, new ArrayList(combo.Items).ToArray());
		// The first entry is selected once the list is filled, without any user action.
		Assert.Equal(0, combo.SelectedIndex);
		Assert.True(combo.Enabled);

		// Choosing index 1 writes that entry's VALUE, 1, to NiInterface as a byte.
		combo.SelectedIndex = 1;
		Assert.Equal((byte)1, Value(CFFDriverBO.enumVariable.NiInterface));
		form.Close();
	}

	[Fact]
	public void AnEmptyInterfaceListSelectsNothingAndAReadOnlyInterfaceIsShownAndNotWritten()
	{
		Form form = Program.Open(_Dtm, "31");
		PrisaLio.ComboBox module = Find<PrisaLio.ComboBox>(form, box => true);
		System.Windows.Forms.ComboBox combo = Field<System.Windows.Forms.ComboBox>(module, "Combo");
		TextBox readOnly = Field<TextBox>(module, "ReadOnlyTextBox");
		SetValue(CFFDriverBO.enumVariable.NiDefinition, string.Format(Interfaces, ""));
		Until(() => combo.Items.Count == 0);
		// An empty list of choices leaves the combo with no selection, -1.
		Assert.Equal(-1, combo.SelectedIndex);

		// The interface chosen before is selected again once the list has it.
		SetValue(CFFDriverBO.enumVariable.NiDefinition, string.Format(Interfaces,
			"<ENUM VALUE=\"1\">if-b</ENUM><ENUM VALUE=\"0\">if-a</ENUM>"));
		// Here if-b comes first, so index 1 is if-a. Its VALUE 0 matches the interface value
		// already held, which shows the selection follows the value, not the position.
		Until(() => combo.Items.Count == 2);
		Assert.Equal(1, combo.SelectedIndex);

		// Marking the offline NiInterface object read-only swaps the combo for the read-only text
		// box.
		_Dtm.BOModule.GetObject(DATASET.OFFLINE, (int)CFFDriverBO.enumVariable.NiInterface).Handling = HANDLING.READONLY;
		Until(() => readOnly.Visible);
		Assert.False(combo.Visible);
		Assert.Equal("if-a", readOnly.Text);
		// Choosing if-b while read-only must leave the stored value at 0.
		combo.SelectedIndex = 0;
		Assert.Equal((byte)0, Value(CFFDriverBO.enumVariable.NiInterface));
		form.Close();
	}

	/// <summary>A child DTM below the channel: its parameters are an FF parameter document.</summary>
	class ChildDtm : IDtm, IDtmParameter
	{
		/// <summary>
		/// An FF parameter document that names tag PT-101 and node 17. The SetAddress window lists
		/// the child by these two values as " 17 PT-101".
		/// </summary>
		internal string Parameters = "<FDT xmlns=\"x-schema:DTMParameterSchema.xml\" xmlns:fdt=\"x-schema:FDTDataTypesSchema.xml\" "
			+ "xmlns:ffmanage=\"x-schema:FFManagement.xml\" xmlns:fftypes=\"x-schema:FFTypes.xml\"><DtmDevice fdt:tag=\"PT-101\"><BusInformation>"
			+ "<UserDefinedBus><ffmanage:ListOfH1NmaVfds><ffmanage:H1NmaVfd><ffmanage:SMIB><ffmanage:AddressAssignment><fftypes:PdTag fdt:tag=\"PT-101\"/>"
			+ "</ffmanage:AddressAssignment></ffmanage:SMIB><ffmanage:NMIB><ffmanage:DlmeBasic><ffmanage:DlmeBasicInfo><ffmanage:ThisNode thisNode=\"17\"/>"
			+ "</ffmanage:DlmeBasicInfo></ffmanage:DlmeBasic></ffmanage:NMIB></ffmanage:H1NmaVfd></ffmanage:ListOfH1NmaVfds></UserDefinedBus>"
			+ "</BusInformation></DtmDevice></FDT>";

		/// <summary>
		/// Returns the same document for every path, and SetParameters replaces it, so a test reads
		/// back exactly what the DTM wrote.
		/// </summary>
		public string GetParameters(string parameterPath) { return Parameters; }
		public bool SetParameters(string parameterPath, string xmlDocument) { Parameters = xmlDocument; return true; }
		public bool Environment(string systemTag, IFdtContainer container) { return true; }
		public bool InitNew(string deviceType) { return true; }
		public bool Config(string userInfo) { return true; }
		public bool SetCommunication(IFdtCommunication communication) { return true; }
		public bool PrepareToRelease() { return true; }
		public bool PrepareToReleaseCommunication() { return true; }
		public bool ReleaseCommunication() { return true; }
		public bool PrepareToDelete() { return true; }
		public bool SetLanguage(int languageId) { return true; }
		public string GetFunctions(string operationState) { return ""; }
		/// <summary>
		/// Function requests are refused, and every other bool call here succeeds.
		/// </summary>
		public bool InvokeFunctionRequest(string invokeId, string functionCall) { return false; }
		public bool PrivateDialogEnabled(bool enabled) { return true; }
	}

	[Fact]
	public void SetAddressListsTheChildDtmAndWritesTheEditedTagToIt()
	{
		// The channel's child table entries, given by the test (a child's licence is refused here).
		object channel = ((IDtmChannel)_Dtm).GetChannels().Item("FFH1");
		// ChildData is a private nested type, so it is found with GetNestedType and built with
		// Activator.CreateInstance, passing the system tag to its constructor.
		Type childData = typeof(CFFDriverChannel).GetNestedType("ChildData", BindingFlags.NonPublic);
		foreach (string strSystemTag in new[] { "CHILD_1", "CHILD_2" })
		{
			// The table is keyed by system tag; Hashtable.Add throws if a key is added twice.
			Field<Hashtable>(channel, "_htChildData").Add(strSystemTag, Activator.CreateInstance(childData, strSystemTag));
		}
		// The child first in the channel's list has no address, so the list leaves it out.
		ArrayList systemTags = ((CFFDriverChannel)channel).DTMSystemTags;
		ChildDtm unlisted = new ChildDtm();
		// Removing ThisNode drops node 17. Renaming the tag to XX-1 lets the end of the test check
		// that this child was not written.
		unlisted.Parameters = unlisted.Parameters.Replace("<ffmanage:ThisNode thisNode=\"17\"/>", "").Replace("PT-101", "XX-1");
		// Children are attached by their position in DTMSystemTags, so each ChildDtm is tied to
		// the order the channel reports.
		_Container.AddChild((string)systemTags[0], unlisted);
		ChildDtm child = new ChildDtm();
		_Container.AddChild((string)systemTags[1], child);

		Form form = Program.Open(_Dtm, "32");
		System.Windows.Forms.ComboBox combo = Field<System.Windows.Forms.ComboBox>(Find<PrisaLio.ComboBox>(form, box => true), "Combo");
		// The list is filled by a job of the DTM, which then selects the first child.
		Until(() => combo.Items.Contains(" 17 PT-101") && Find<TextBox>(form, box => box.Text == "PT-101") != null);
		// Only the child that has an address is listed.
		Assert.Equal(1, combo.Items.Count);
		Assert.NotNull(Find<TextBox>(form, box => box.Text == "17"));

		TextBox tag = Find<TextBox>(form, box => box.Text == "PT-101");
		tag.Text = "PT-200";
		// OnKeyDown is protected, so it is invoked by reflection. Pressing Enter is what commits
		// the edited tag to the selected child.
		typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tag, new object[] { new KeyEventArgs(Keys.Enter) });
		XmlDocument parameters = new XmlDocument();
		parameters.LoadXml(child.Parameters);
		// The tag attribute is read in the namespace URI that the document's fdt prefix is bound
		// to.
		Assert.Equal("PT-200", parameters.DocumentElement["DtmDevice"].GetAttribute("tag", "x-schema:FDTDataTypesSchema.xml"));
		// The unlisted child still has its own tag, so only the selected child was written.
		Assert.Contains("fdt:tag=\"XX-1\"", unlisted.Parameters);
		form.Close();
	}

	[Fact]
	public void TheAboutBoxShowsTheVersionOfTheDtmAndClosingEndsTheUserInterface()
	{
		Form form = Program.Open(_Dtm, "36");
		// The label must show the DTM assembly's version after the fixed product text.
		Assert.NotNull(Find<Label>(form, label => label.Text == "FF CommDTM (FDT1.2) " + typeof(CFFDriverMain).Assembly.GetName().Version));
		// One control is open while the about box is shown, and none after it is closed.
		Assert.Equal(1, _Dtm.ActiveX.NumberOfOpenControls());
		form.Close();
		Assert.Equal(0, _Dtm.ActiveX.NumberOfOpenControls());
	}
}
