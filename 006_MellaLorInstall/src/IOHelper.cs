using System;
using System.IO;

namespace MellaLor.Install
{
	/// <summary>
	/// The installer's log: MellaLor.Install.log in the temp folder of the account running setup,
	/// appended to and flushed on every line.
	/// </summary>
	public static class IOHelper
	{
		private static readonly Lazy<TextWriter> s_log = new Lazy<TextWriter>(() =>
			TextWriter.Synchronized(new StreamWriter(Path.Combine(Path.GetTempPath(), "MellaLor.Install.log"), true) { AutoFlush = true }));

		public static TextWriter Log
		{
			get { return s_log.Value; }
		}
	}
}
