// Part of the host that plays Android's part: what a phone would show or do (a notification, a
// vibration, an opened link...) is printed and kept, so a run shows it.
using System;
using System.Collections.Generic;

namespace EMMA.Host
{
	public static class HostLog
	{
		public static readonly List<string> Lines = new List<string>();

		public static void Print(string line)
		{
			lock (Lines)
				Lines.Add(line);
			Console.WriteLine("[android] " + line);
		}
	}
}
