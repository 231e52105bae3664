namespace LorlaVex
{
    /// <summary>A reference to a switch handler method which takes a command and a list of parameters</summary>
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);
    /// <summary>A reference to a switch handler method which takes a command and a single parameter value</summary>
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
}
