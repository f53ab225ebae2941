/*
 * Defines a sealed, serializable exception with the three usual constructors. It also has the
 * private constructor that runtime deserialization calls.
 */
using System;
using System.Runtime.Serialization;

[Serializable]
sealed class CacheException : Exception
{
	public CacheException()
	{
	}

	public CacheException(string s) : base(s)
	{
	}

	public CacheException(string s, Exception ex) : base(s, ex)
	{
	}

	private CacheException(SerializationInfo info, StreamingContext context) : base(info, context)
	{
	}
}
