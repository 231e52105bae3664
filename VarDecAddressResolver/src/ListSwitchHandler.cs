/*
 * Declares a callback signature for a command switch that receives several parameter strings.
 */
namespace LorlaVex
{
    public delegate void ListSwitchHandler(string commandSwitch, string[] parameters);
}
