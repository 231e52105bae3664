namespace LorlaVex.MotoZip
{
	/// <summary>
	/// Represents the method that will handle events for commandline switches
	/// which accept a single parameter.
	/// </summary>
	/// <param name="commandSwitch">Stores the triggered switch name.</param>
	/// <param name="parameter">A string value parameter specified with the switch.</param>
	public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);

	/// <summary>
	/// Represents the method that will handle events for commandline switches
	/// which accept an array (list) of parameter values.
	/// </summary>
	/// <param name="commandSwitch">Stores the triggered switch name.</param>
	/// <param name="parameters">An array of string values specified with the switch.</param>
	public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);
}
