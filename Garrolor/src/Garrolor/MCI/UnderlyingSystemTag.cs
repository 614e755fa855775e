/*
 * Declares the delegate signatures for tag value, tag metadata and tag list change notifications,
 * a plain name and value tag record, and the MetricType enum that separates property metrics from
 * command metrics.
 */
using System;
using System.Collections.Generic;
using Opc.Ua;

using Opc.Ua.Server;
using MQTTnet;
using MQTTnet.Packets;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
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

	/// <summary>
	/// One named value of a block in the underlying system.
	/// </summary>
	public class UnderlyingSystemTag
	{
		public string Name { get; set; }

		public object Value { get; set; }
	}

	/// <summary>
	/// MciMqtt imports this class statically, so MetricType.Property and MetricType.Command appear
	/// unqualified when incoming metrics are classified.
	/// </summary>
	internal static class MetricCategories
	{
		public enum MetricType
		{
			Property,
			Command
		}
	}
}
