/*
 * Attaches a name string to a class or struct; derived types do not inherit it.
 */
using System;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = false)]
public sealed class SerializedNameAttribute : Attribute
{
	public readonly string name;

	public SerializedNameAttribute(string name)
	{
		this.name = name;
	}
}
