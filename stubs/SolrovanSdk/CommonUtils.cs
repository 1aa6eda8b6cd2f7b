// Stand-in for the Solrovan host SDK: the maker's common helpers and the air schedule's block types.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml.Linq;
using Solrovan.Sys;

namespace Solrovan.AirSchedule
{
	public enum BlockType
	{
		Commercial = 0x1,
		News = 0x2,
		Broadcast = 0x4,
		Music = 0x10,
		Unknown = 0x40000000
	}
}

namespace D3.Core.Annotations
{
	[AttributeUsage(AttributeTargets.All)]
	public class NotNullAttribute : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.All)]
	public class CanBeNullAttribute : Attribute
	{
	}
}

namespace CommonUtils.Annotations
{
	[AttributeUsage(AttributeTargets.All)]
	public class NotNullAttribute : Attribute
	{
	}
}

namespace CommonUtils.Extensions.Xml
{
	public static class XElementExtensions
	{
		public static int ToInt(this XElement element, int default_value = 0)
		{
			return int.TryParse(element?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int value) ? value : default_value;
		}

		public static long ToLong(this XElement element, long default_value = 0)
		{
			return long.TryParse(element?.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long value) ? value : default_value;
		}

		public static string ToString(this XElement element, string default_value)
		{
			return element?.Value ?? default_value;
		}
	}
}

namespace Solrovan.Sys
{
	public static class ExceptionExpander
	{
		public static string Expand(Exception exception)
		{
			if (exception == null)
				return null;

			var text = new StringBuilder();
			for (Exception e = exception; e != null; e = e.InnerException)
				text.AppendLine($"{e.GetType().FullName}: {e.Message}").AppendLine(e.StackTrace);
			return text.ToString();
		}
	}
}

namespace CommonUtils.Log.Helpers
{
	public static class ExceptionExtensions
	{
		public static string Expand(this Exception exception) => ExceptionExpander.Expand(exception);
	}
}

namespace D3.Core
{
	public class ThreadSafeList<T>
	{
		private readonly List<T> _items = new List<T>();

		// Adds the item; says whether the list was empty before.
		public bool AddCheckEmpty(T item)
		{
			lock (_items)
			{
				_items.Add(item);
				return _items.Count == 1;
			}
		}

		public bool TryPeekHead(out T item)
		{
			lock (_items)
			{
				item = _items.Count > 0 ? _items[0] : default;
				return _items.Count > 0;
			}
		}

		public bool PopHead(out T item)
		{
			lock (_items)
			{
				if (!TryPeekHead(out item))
					return false;
				_items.RemoveAt(0);
				return true;
			}
		}
	}
}
