namespace BRADADEX.DTO {
    /// <summary>
    /// Lookup entry whose value and text are set only by the constructor and exposed read-only.
    /// </summary>
    public class SimpleLookupDTO : ILookupDTO {
        private string value;
        private string text;

        /// <summary>
        /// Both arguments are stored as given, including null.
        /// </summary>
        public SimpleLookupDTO( string value, string text ) {
            this.value = value;
            this.text = text;
        }

        public string Value {
            get { return this.value; }
        }

        public string Text {
            get { return this.text; }
        }
    }
}
