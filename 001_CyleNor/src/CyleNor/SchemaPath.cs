/*
 * A read-only pairing of a protocol identifier and a path string, both set once by the internal
 * constructor.
 */
namespace CyleNor
{
	internal class SchemaPath
	{
		private string m_Path = "";
		private string m_ProtocolId = "";

		internal SchemaPath(string protocolid, string path)
		{
			m_ProtocolId = protocolid;
			m_Path = path;
		}

		public string Path
		{
			get { return m_Path; }
		}

		public string ProtocolId
		{
			get { return m_ProtocolId; }
		}
	}
}
