/*
 * A base for lookup converters: subclasses supply the single-item ConvertFrom, and ConvertAllFrom
 * reuses it for every element of a list.
 */
using System.Collections.Generic;
using BRADADEX.DTO;

namespace BRADADEX.Task.Converters
{
    public abstract class ObjectToLookupConverter<ObjectToConvert> : IObjectToLookupConverter<ObjectToConvert>
    {
        public abstract ILookupDTO ConvertFrom(ObjectToConvert objectToConvert);
        public IList<ILookupDTO> ConvertAllFrom(IList<ObjectToConvert> objectsToConvert)
        {
            // Copying into a List makes ConvertAll usable for any IList; the result keeps the
            // input's order and length, and a null list throws.
            return new List<ObjectToConvert>(objectsToConvert).ConvertAll(
                delegate(ObjectToConvert objectToConvert) 
                { 
                    return ConvertFrom(objectToConvert); 
                });
        }
    }
}
