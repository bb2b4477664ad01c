/*
 * Each method resolves one value by calling pw on RuntimeHost.ams() with RuntimeHost.amu(), a
 * fixed string key and a null argument array, then casts the returned object to int or
 * CacheHandle, so a result of another type fails at runtime.
 */
using System.Security.Cryptography;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;

using System.Runtime.ExceptionServices;
using System.Security;
using System.Security.Principal;

internal static class LookupHelpers
{
	public static int ResolveCount()
	{
		return (int)RuntimeHost.ams().pw(RuntimeHost.amu(), "\\@K28W4fp[", (object[])null);
	}

	public static int ResolveLimit()
	{
		return (int)RuntimeHost.ams().pw(RuntimeHost.amu(), "\\@K1s[Cs;h", (object[])null);
	}

	public static CacheHandle ResolveProvider()
	{
		return (CacheHandle)RuntimeHost.ams().pw(RuntimeHost.amu(), "\\@K24WP-$\\", (object[])null);
	}
}
