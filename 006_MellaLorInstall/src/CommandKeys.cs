namespace MellaLor.Install
{
	/// <summary>
	/// Installer parameters that run a command; parameter names match these ignoring case.
	/// </summary>
	public enum CommandKeys
	{
		CreateShortcuts,
		DeleteShortcuts
	}
}
