/*
 * Builds the machine name, the given text and the current minute (0–59, from the "%m" custom
 * format) into one string. It passes that to the native SHA256 export and returns the text written
 * into the output buffer, so the result changes from minute to minute.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace VelraNex
{
	internal class SHA
	{
		[DllImport("SHA256.dll", EntryPoint = "SHA256", CallingConvention = CallingConvention.Cdecl)]
		public static extern void SHA256(StringBuilder data, StringBuilder outdata);

		public static string GetSHA(string guid)
		{
			StringBuilder input = new StringBuilder(Environment.MachineName + guid + DateTime.Now.ToString("%m"));
			StringBuilder output = new StringBuilder(65); //64자 + NUL
			SHA256(input, output);
			return output.ToString();
		}
	}
}
