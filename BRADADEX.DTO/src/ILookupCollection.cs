/*
 * Contract for a source of lookup entries that fills a given list.
 */
namespace BRADADEX.DTO {
    public interface ILookupCollection {
        void BindTo(ILookupList list);
    }
}
