/*
 * Marker attribute with no members, allowed once per method, property or field.
 */
using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
public class NameAttribute : Attribute
{
}
