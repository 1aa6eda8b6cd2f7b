// Stand-in for the Solrovan host SDK: the host's environment and its settings store, kept in memory.
using System;
using System.Collections.Concurrent;
using NetHelpers;
using Solrovan.Plugins;

namespace NetHelpers
{
	public interface IValueContainer
	{
		object GetValue(string name);

		void SetValue(string name, object value);
	}
}

namespace Solrovan.Sys
{
	public static class SolrovanEnvironment
	{
		public static SettingsStore ConfigurationImpl { get; set; } = new SettingsStore();

		public static PluginManager PluginManagerImpl { get; set; }
	}

	public class SettingsStore
	{
		private readonly ConcurrentDictionary<string, ValueContainer> _nodes = new ConcurrentDictionary<string, ValueContainer>();

		public IValueContainer GetSettingsNode(Type type, string node_name)
		{
			return _nodes.GetOrAdd(type.FullName + "/" + node_name, _ => new ValueContainer());
		}

		private class ValueContainer : IValueContainer
		{
			private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();

			public object GetValue(string name) => _values.TryGetValue(name, out object value) ? value : null;

			public void SetValue(string name, object value) => _values[name] = value;
		}
	}
}
