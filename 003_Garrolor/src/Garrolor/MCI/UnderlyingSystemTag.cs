using System;
using System.Collections.Generic;
using Opc.Ua;

using Opc.Ua.Server;
using MQTTnet;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Net.Configuration;
using System.Security.Cryptography.X509Certificates;
using static Garrolor.MCI.MetricCategories;
using garrolor.mci.opc.server.mqtt;

namespace Garrolor.MCI
{
	#region Delegates

	internal delegate void TagValueChangedEventHandler(string tagName, Variant value, DateTime timestamp);
	internal delegate void TagMetadataChangedEventHandler(UnderlyingSystemTag tag);
	public delegate void TagsChangedEventHandler(IList<UnderlyingSystemTag> tags);

	#endregion
	internal static class MetricCategories
	{
		public enum MetricType
		{
			Property,
			Command
		}
	}
}
