// Stand-in for the Solrovan host SDK: plug-in exports and the host's plug-in manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Solrovan.Plugins
{
	public enum CreationPolicy
	{
		Shared
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ExportingAttribute : Attribute
	{
		public Type Contract { get; }

		// Only CreationPolicy.Shared exists here: each exported class is created once.
		public ExportingAttribute(Type contract, CreationPolicy policy)
		{
			Contract = contract;
		}
	}

	public class PluginManager
	{
		private readonly Assembly[] _assemblies;
		private readonly Dictionary<Type, object> _shared = new Dictionary<Type, object>();

		public PluginManager(params Assembly[] plugin_assemblies)
		{
			_assemblies = plugin_assemblies;
		}

		public object CompositeImport(Type contract)
		{
			Type type = _assemblies.SelectMany(LoadableTypes)
				.FirstOrDefault(t => t.GetCustomAttribute<ExportingAttribute>()?.Contract == contract);
			if (type == null)
				return null;

			lock (_shared)
			{
				if (!_shared.TryGetValue(type, out object instance))
					_shared[type] = instance = Activator.CreateInstance(type);
				return instance;
			}
		}

		// Where WPF is absent (Mono), the plug-in's views can't load: the other types are still searched.
		private static IEnumerable<Type> LoadableTypes(Assembly assembly)
		{
			try
			{
				return assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException e)
			{
				return e.Types.Where(t => t != null);
			}
		}
	}
}

namespace D23API.ViDiGo
{
	public interface IViDiGoPluginManager
	{
		void ShowConfigDialog(IntPtr owner_window);
	}
}
