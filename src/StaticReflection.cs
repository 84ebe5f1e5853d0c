using System;
using System.Linq.Expressions;

public static class StaticReflection
{
	/// <summary>
	/// The member's name from an expression such as x => x.attack (a boxing Convert is unwrapped).
	/// </summary>
	public static string GetMemberName<T>(Expression<Func<T, object>> expression)
	{
		Expression body = expression.Body;
		if (body is UnaryExpression unary) body = unary.Operand;
		return ((MemberExpression)body).Member.Name;
	}
}
