/*
 * Contract for one lookup entry pairing a value with display text.
 */
namespace BRADADEX.DTO {
    public interface ILookupDTO {
        string Value { get; }
        string Text { get; }
    }
}
