/*
 * Keeps its own copy of the entries it was given and copies them into any ILookupList on request.
 */
namespace BRADADEX.DTO {
    public class LookupCollection : ILookupCollection {
        private System.Collections.Generic.IList<ILookupDTO> items;

        public LookupCollection( System.Collections.Generic.IEnumerable<ILookupDTO> items ) {
            // Copying means later additions or removals in the caller's sequence don't change this
            // collection.
            this.items = new System.Collections.Generic.List<ILookupDTO>(items);

        }

        public int Count {
            get { return this.items.Count; }
        }

        public void BindTo( ILookupList list ) {
            // Clearing first makes each bind replace the list's contents, so repeated binds don't
            // duplicate entries.
            list.Clear();
            foreach ( ILookupDTO item in this.items ) {
                list.Add( item );
            }
        }


    }
}
