/*
 * Wraps an application id string together with the file extension of its SID file, supports custom
 * binary serialization, and compares ids without regard to case. Ids read from file names are
 * decoded with FilenameStringConverter and encoded again whenever a file name is built.
 */
using System;
using System.Runtime.Serialization;
using Obtanix.Utility;

namespace Obtanix.Sid
{
    [Serializable]
    public class ApplicationIdentifier : ISerializable
    {
        string _appIdString = String.Empty;
        string _fileExtension = String.Empty;

        public ApplicationIdentifier()
        {
        }

        public ApplicationIdentifier(string applicationId, string fileExtension)
        {
            _appIdString = applicationId;
            _fileExtension = fileExtension;
        }

        public static ApplicationIdentifier CreateFromSidFile(string encodedName, string fileExtension)
        {
            return new ApplicationIdentifier(FilenameStringConverter.Decode(encodedName), fileExtension);
        }

        /// <summary>
        /// Data written without a _fileExtension entry deserializes with ".sid" as its extension.
        /// </summary>
        public ApplicationIdentifier(SerializationInfo info, StreamingContext context)
        {
            _appIdString = info.GetString("_appIdString");
            _fileExtension = info.Exists("_fileExtension") ? info.GetString("_fileExtension") : ".sid";
        }

        #region ISerializable Members

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("_appIdString", _appIdString);
            info.AddValue("_fileExtension", _fileExtension);
        }

        #endregion

        public override string ToString() { return _appIdString; }


        /// <summary>
        /// Only the id takes part in equality, compared with invariant culture and ignoring case.
        /// The extension is ignored, so "Abc" with ".sid" equals "ABC" with any other extension.
        /// </summary>
        public override bool Equals(object obj)
        {
            var appId = obj as ApplicationIdentifier;
            if (appId == null)
                return false;
            return String.Equals(_appIdString, appId._appIdString, StringComparison.InvariantCultureIgnoreCase);
        }

        public override int GetHashCode()
        {
            // Uses the same comparer as Equals, so ids that compare equal also hash alike.
            return StringComparer.InvariantCultureIgnoreCase.GetHashCode(_appIdString);
        }

        public string AsFilenameWithoutExtension
        {
            get { return FilenameStringConverter.Encode(_appIdString); }
        }

        public string AsFilename
        {
            // The encoded id is followed by the stored extension exactly as given; no dot is
            // added.
            get { return FilenameStringConverter.Encode(_appIdString) + _fileExtension; }
        }
    }
}
