/*
 * A contract for turning one object, or a list of such objects, into lookup entries.
 */
using System.Collections.Generic;
using BRADADEX.DTO;

namespace BRADADEX.Task.Converters
{
    public interface IObjectToLookupConverter<ObjectToConvert>
    {
        ILookupDTO ConvertFrom(ObjectToConvert objectToConvert);
        IList<ILookupDTO> ConvertAllFrom(IList<ObjectToConvert> objectsToConvert);
    }
}
