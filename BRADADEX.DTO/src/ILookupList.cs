/*
 * Contract for a list that receives lookup entries and exposes a selection.
 */
namespace BRADADEX.DTO {
    public interface ILookupList {
        void Add(ILookupDTO dto);
        void Clear();
        ILookupDTO SelectedItem { get; }

    }
}
