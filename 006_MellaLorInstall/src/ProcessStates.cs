namespace MellaLor.Install
{
	/// <summary>
	/// Installer step a command runs in; logged with each command.
	/// </summary>
	public enum ProcessStates
	{
		Install,
		Rollback,
		UnInstall,
		Commit
	}
}
