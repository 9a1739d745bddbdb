using System.Xml.Serialization;

namespace MineLinDTM.LiveList
{
	/// <summary>
	/// Writes a LiveList as the live-list XML the live-list control reads.
	/// </summary>
	internal class LiveListXmlSerializer : XmlSerializer
	{
		public LiveListXmlSerializer() : base(typeof(LiveList))
		{
		}
	}
}
