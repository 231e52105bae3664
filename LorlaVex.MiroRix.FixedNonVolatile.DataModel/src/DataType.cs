namespace LorlaVex.MiroRix.FixedNonVolatile.DataModel
{
    /// <summary>
    /// The data type of a fixed non-volatile data store. The names are the MATLAB/Simulink type
    /// names, which is how a layout XML file writes them in its Datatype element.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(false)]
    public enum DataType
    {
        @double,
        single,
        int8,
        uint8,
        int16,
        uint16,
        int32,
        uint32,
        boolean
    }
}
