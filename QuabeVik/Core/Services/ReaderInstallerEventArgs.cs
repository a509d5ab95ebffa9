/*
 * Event data holding one flag, IsInstalled, set at construction.
 */
using System;

namespace QuabeVik.Core.Services
{
	public class ReaderInstallerEventArgs : EventArgs
	{
		public ReaderInstallerEventArgs(bool installed)
		{ IsInstalled = installed; }

		public bool IsInstalled { get; private set; }
	}
}
