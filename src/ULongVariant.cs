/*
 * Wraps a ulong as a TypedValue tagged with type code 17. Content converts incoming objects to the
 * ulong, and LoadFrom copies from other TypedValue kinds by switching on their type code.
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

internal sealed class ULongVariant : TypedValue
{
	private ulong number;

	public ULongVariant()
		: base(17)
	{
	}

	public ulong Number
	{
		get { return number; }
		set { number = value; }
	}

	public override object Content
	{
		get
		{
			return Number;
		}
		set
		{
			// Unless overflow checking is enabled, these casts wrap or truncate, so -1 as a short
			// becomes 18446744073709551615 and 2.9 as a double becomes 2.
			if (value is short)
			{
				Number = (ulong)(short)value;
			}
			else if (value is int)
			{
				Number = (ulong)(int)value;
			}
			else if (value is long)
			{
				Number = (ulong)(long)value;
			}
			else if (value is float)
			{
				Number = (ulong)(float)value;
			}
			else if (value is double)
			{
				Number = (ulong)(double)value;
			}
			else
			{
				// Other types go through Convert.ToUInt64, which returns 0 for null and throws for
				// negative or out-of-range values.
				Number = Convert.ToUInt64(value);
			}
		}
	}

	public override TypedValue Duplicate()
	{
		ULongVariant copy = new ULongVariant();
		copy.Number = number;
		// Carries the source's bmf() value onto the copy.
		copy.avf(bmf());
		return copy;
	}

	public override TypedValue LoadFrom(TypedValue source)
	{
		avf(source.bmf());
		// Dispatches on the source's type code. Case 17 copies the Number directly, and any
		// unlisted code throws ArgumentOutOfRangeException.
		switch (source.avf())
		{
		case 19:
			Number = Convert.ToByte(((ByteValue)source).alu());
			break;
		case 23:
			Number = (ulong)((LongValue)source).avy();
			break;
		case 20:
			Number = (ulong)((IntValue)source).nm();
			break;
		case 15:
			Number = (ulong)((DecimalValue)source).apo();
			break;
		case 18:
			Number = (ulong)((GuidValue)source).aav();
			break;
		case 9:
			Number = (ulong)((StringValue)source).ati();
			break;
		case 21:
			Number = (ulong)((DateValue)source).awl();
			break;
		case 26:
			Number = (ulong)((FloatValue)source).bad();
			break;
		case 17:
			Number = ((ULongVariant)source).Number;
			break;
		case 10:
			Number = Convert.ToUInt64((object)((ObjectValue)source).azg());
			break;
		case 7:
			Number = Convert.ToUInt64(((BoolValue)source).bap());
			break;
		case 22:
			Number = (ulong)(long)(IntPtr)((IntPtrValue)source).awn();
			break;
		case 14:
			Number = (ulong)(UIntPtr)((UIntPtrValue)source).anh();
			break;
		case 24:
			Number = (ulong)((DoubleValue)source).asm();
			break;
		case 11:
			Number = (ulong)((CharValue)source).aae();
			break;
		default:
			throw new ArgumentOutOfRangeException();
		}
		// Returns this so the call can be chained.
		return this;
	}
}
