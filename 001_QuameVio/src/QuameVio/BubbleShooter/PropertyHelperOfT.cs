/*
 * Turns a lambda such as x => x.Name into its PropertyInfo, unwrapping the boxing conversion a
 * value-type property gets when TValue is object. Fields and method calls throw ArgumentException.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace QuameVio.BubbleShooter
{
	public static class PropertyHelper<T>
	{
		public static PropertyInfo GetProperty<TValue>(Expression<Func<T, TValue>> selector)
		{
			Expression body = selector.Body;
			// Value-type properties selected as object come wrapped in a conversion.
			if (body.NodeType == ExpressionType.Convert)
			{
				body = ((UnaryExpression)body).Operand;
			}
			MemberExpression member = body as MemberExpression;
			PropertyInfo property = member == null ? null : member.Member as PropertyInfo;
			if (property == null)
			{
				throw new ArgumentException("Expression is not a property: " + selector);
			}
			return property;
		}
	}
}
