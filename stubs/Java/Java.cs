// Stand-in for the Java classes Mono.Android binds (Java.Lang, Java.IO, Java.Text) that the game uses.
using System;

namespace Java.Lang
{
	public class Object { }

	public static class JavaSystem
	{
		public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
	}

	public class Class
	{
		public string CanonicalName { get; private set; }
		public static Class FromType(Type type) => new Class { CanonicalName = type.FullName };
	}
}

namespace Java.IO
{
	public class FileNotFoundException : System.IO.FileNotFoundException
	{
		public FileNotFoundException(string name) : base(name, name) { }
	}

	/// <summary>An open file: here the path of the file on disk.</summary>
	public class FileDescriptor
	{
		public string Path { get; }
		public FileDescriptor(string path) { Path = path; }
	}
}

namespace Java.Text
{
	public class NumberFormat
	{
		public static NumberFormat PercentInstance { get; } = new NumberFormat();
	}
}
