/*
 * Holds an index, a byte payload, a timestamp and a length in mutable fields, exposed through
 * get/set properties that store any value without checks.
 */
using System;
using System.Security.Cryptography;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Principal;

internal sealed class PayloadRecord : RecordBase
{
	private int index;

	private byte[] payload;

	private long timestamp;

	private int length;

	public PayloadRecord()
	{
	}

	public int Index
	{
		get { return index; }
		set { index = value; }
	}

	/// <summary>
	/// Hands out the stored array reference itself, so callers share the same bytes.
	/// </summary>
	public byte[] Payload
	{
		get { return payload; }
		set { payload = value; }
	}

	public long Timestamp
	{
		get { return timestamp; }
		set { timestamp = value; }
	}

	public int Length
	{
		get { return length; }
		set { length = value; }
	}
}
