/*
 * Reads a public property by name through reflection, returning null when the type has no such
 * property.
 */
using System.Reflection;

namespace QuameVio.BubbleShooter
{
	public static class PropertyHelper
	{
		public static object GetPropertyValue(object target, string propertyName)
		{
			PropertyInfo property = target.GetType().GetProperty(propertyName);
			return property == null ? null : property.GetValue(target, null);
		}
	}
}
