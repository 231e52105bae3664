namespace Obtanix.Sid
{
    /// <summary>
    /// What changed between two parameters of the same name.
    /// </summary>
    public enum ParameterDifferenceType
    {
        DataType,
        Access,
        InitialValue,
        Range,
        Units,
        SecurityLevel,
        Address,
        NonVolatileGroup,
    }
}
