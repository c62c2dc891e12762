/*
 * Runs one VwForm window on a single-threaded-apartment main thread.
 */
using System;
using System.Windows.Forms;

namespace StatusViewer
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new VwForm());
		}
	}
}
