using System;
using System.Collections;
using System.Resources;
using CWBaseDefinitions;
using Jigfdt.Fdt100;

namespace CyleNor
{
	/// <summary>
	/// The channels of a DTM in the order they were added; the frame gets it from
	/// IDtmChannel.GetChannels. Channel names are unique.
	/// </summary>
	public class CWChannelCollection : IFdtChannelCollection, IEnumerable, IDisposable
	{
		#region private data

		private ArrayList _Channels = new ArrayList();
		private CWBaseDTM _DTMModule;

		#endregion

		public CWChannelCollection(CWBaseDTM DTMModule)
		{
			_DTMModule = DTMModule;
		}

		#region IFdtChannelCollection

		/// <summary>
		/// A string selects the channel by name, a number by its zero-based position. Null when
		/// there is no such channel.
		/// </summary>
		public IFdtChannel Item(object index)
		{
			CWBaseChannel channel = null;
			if (index is string)
			{
				channel = Channel((string)index);
			}
			else
			{
				int i = Convert.ToInt32(index);
				if (i >= 0 && i < _Channels.Count)
				{
					channel = (CWBaseChannel)_Channels[i];
				}
			}
			return channel;
		}

		public int Count
		{
			get { return _Channels.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return _Channels.GetEnumerator();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns false, and does not add it, when a channel of the same name is already there.
		/// </summary>
		public bool AddChannel(CWBaseChannel Channel)
		{
			bool bResult = false;
			if (null == this.Channel(Channel.ChannelName))
			{
				_Channels.Add(Channel);
				bResult = true;
			}
			else if (_DTMModule.Tracer.IsEnabled)
			{
				_DTMModule.Tracer.Trace(TRACE_MODULE.CHANNEL, TRACE_LEVEL.ALWAYS, "Channel already exists: " + Channel.ChannelName);
			}
			return bResult;
		}

		/// <summary>
		/// The channel of that name, or null.
		/// </summary>
		public CWBaseChannel Channel(string strChannelName)
		{
			CWBaseChannel result = null;
			foreach (CWBaseChannel channel in _Channels)
			{
				if (channel.ChannelName == strChannelName)
				{
					result = channel;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Fills ChannelNames with the names of all channels, in order.
		/// </summary>
		public void GetChannelNames(ref string[] ChannelNames)
		{
			ChannelNames = new string[_Channels.Count];
			for (int i = 0; i < _Channels.Count; i++)
			{
				ChannelNames[i] = ((CWBaseChannel)_Channels[i]).ChannelName;
			}
		}

		#endregion

		#region persistence

		/// <summary>
		/// Every channel reads its own entries from the DTM's persisted data.
		/// </summary>
		internal void Load(Hashtable dict)
		{
			foreach (CWBaseChannel channel in _Channels)
			{
				channel.Load(dict);
			}
		}

		/// <summary>
		/// Every channel writes its own entries.
		/// </summary>
		internal void Save(ResXResourceWriter xmlres)
		{
			foreach (CWBaseChannel channel in _Channels)
			{
				channel.Save(xmlres);
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Disposes every channel and empties the collection.
		/// </summary>
		public void Dispose()
		{
			foreach (CWBaseChannel channel in _Channels)
			{
				channel.Dispose();
			}
			_Channels.Clear();
			_DTMModule = null;
		}

		#endregion
	}
}
