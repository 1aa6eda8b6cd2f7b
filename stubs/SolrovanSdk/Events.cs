// Stand-in for the Solrovan host SDK: the host's event server, delivering each event on the sender's thread.
using System.Collections.Generic;
using System.Linq;

namespace Solrovan.Events
{
	public interface IEvent
	{
		string SaveToXmlStr();
	}

	public interface IEventEndPoint
	{
		bool OnAcceptEvent(IEvent evt);

		IEvent OnEvent(IEvent incoming);

		string EventEndPointName { get; }
	}

	public interface IEventServerConnection
	{
		void Subscribe(string event_name, string event_type, string filter);

		void Disconnect();
	}

	public static class EventManager
	{
		private static readonly List<Connection> _connections = new List<Connection>();

		public static IEventServerConnection Connect(IEventEndPoint end_point, string thread_name)
		{
			var connection = new Connection {EndPoint = end_point};
			lock (_connections)
				_connections.Add(connection);
			return connection;
		}

		// The host's side: sends an event to each connected end point subscribed to its name and type.
		public static void Send(string event_name, string event_type, string xml)
		{
			IEvent evt = new XmlEvent(xml);
			Connection[] connections;
			lock (_connections)
				connections = _connections.Where(c => c.IsSubscribed(event_name, event_type)).ToArray();

			foreach (Connection connection in connections)
			{
				if (connection.EndPoint.OnAcceptEvent(evt))
					connection.EndPoint.OnEvent(evt);
			}
		}

		private class Connection : IEventServerConnection
		{
			private readonly HashSet<string> _subscriptions = new HashSet<string>();

			public IEventEndPoint EndPoint { get; set; }

			// The filter is not applied: the plug-in subscribes with an empty one.
			public void Subscribe(string event_name, string event_type, string filter)
			{
				lock (_subscriptions)
					_subscriptions.Add(event_name + "/" + event_type);
			}

			public bool IsSubscribed(string event_name, string event_type)
			{
				lock (_subscriptions)
					return _subscriptions.Contains(event_name + "/" + event_type);
			}

			public void Disconnect()
			{
				lock (_connections)
					_connections.Remove(this);
			}
		}

		private class XmlEvent : IEvent
		{
			private readonly string _xml;

			public XmlEvent(string xml)
			{
				_xml = xml;
			}

			public string SaveToXmlStr() => _xml;
		}
	}
}
