/*
 * Declares a callback signature for a command switch that receives a single parameter string.
 */
namespace LorlaVex
{
    public delegate void SimpleSwitchHandler(string commandSwitch, string parameter);
}
