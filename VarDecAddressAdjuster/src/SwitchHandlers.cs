/*
 * Declares the callback shapes for switches that take one argument or a comma-separated list.
 */
namespace Obtanix
{
  public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);

  public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
}
