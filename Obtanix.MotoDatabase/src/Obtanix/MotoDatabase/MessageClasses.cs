using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace Obtanix.MotoDatabase
{
    /// <summary>
    /// A simply log message implementation of the IMessage interface
    /// </summary>
    public class Message : IMessage
    {
        /// <summary>
        /// The category of message
        /// </summary>
        private MessageCategory category;
		public MessageCategory Category {
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// DateTime object of presumably when the message was generated
        /// </summary>
        private DateTime timeStamp = DateTime.Now;
		public DateTime TimeStamp {
            get { return timeStamp; }
            set { timeStamp = value; }
        }

        /// <summary>
        /// The text of the message
        /// </summary>
        private string text = string.Empty;
		public string Text {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// Protected constructor to allow for serialization
        /// </summary>
        protected Message() {}
		
        /// <summary>
        /// Public constructory to allow message to be logged
        /// </summary>
        /// <param name="cat"></param>
        /// <param name="msg"></param>
        public Message(MessageCategory cat, string msg)
        {
            category = cat;
            text = msg;
        }
    }

    /// <summary>
    /// Serialized through XmlSerializer on its own type, which needs the protected parameterless
    /// constructors and the public Errors, Warnings and Messages properties.
    /// </summary>
    [XmlRoot("Application_Log")]
    public class XmlMessageWriter : IMessageCollector
    {
        /// <summary>
        /// Created on first Add or AddRange, so readers must allow for null until something is
        /// added.
        /// </summary>
        private List<IMessage> messages;

        /// <summary>
        /// Full path to where the log file will be saved
        /// </summary>
        private string logPath;

        /// <summary>
        /// Only public constructor; 
        /// </summary>
        /// <param name="path"></param>
        public XmlMessageWriter (string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }
            logPath = path;
        }

        /// <summary>
        /// Protected no argument constructor to allow serialization
        /// </summary>
        protected XmlMessageWriter(){}

        /// <summary>
        /// Only this and the Write() methods get special treatment and die quietly if an exception is
        /// thrown while attempting to write the log file to disk.  The general principal is to let it
        /// die quietly if at all possible as it will be considered non-fatal if logging fails.
        /// </summary>
        ~XmlMessageWriter()
        {
            // Any failure to write the log is swallowed here, so a bad path or locked file yields
            // no log and no error.
            try {
                Write();
            }
            catch (Exception) {
            }
        }

		/// <summary>
		/// Counted on each read from the current messages; the empty setter exists only so
		/// XmlSerializer will output the property.
		/// </summary>
		public int Errors {
			get {
				int numberOfErrors = 0;

				if (messages != null) {
		            foreach (IMessage msg in messages) { 
		                 if (msg.Category == MessageCategory.Error) {
		                    numberOfErrors++;
		                }
		            }
				}
	            return numberOfErrors;
			}
			set {
			}
		}

		public int Warnings {
			get {
				int numberOfWarnings = 0;
				
				if (messages != null) { 
		            foreach (IMessage msg in messages) {
		                 if (msg.Category == MessageCategory.Warning) {
		                    numberOfWarnings++;
		                }
		            }
				}
	            return numberOfWarnings;
			}
			set {
			}
		}

		/// <summary>
		/// Declared as object[] with Message as the item type, so only Message instances in the
		/// list serialize; the empty setter exists for XmlSerializer.
		/// </summary>
		[XmlArray]
		[XmlArrayItem(Type=typeof(Message))]
		public object[] Messages {
			get {
				if (messages == null) { 
					// An empty array keeps the serialized log well formed when nothing was logged.
					return new Message[0];
				}
				return messages.ToArray();
			}
			set {
			}
		}
		
		/// <summary>
        /// Adds an IMessage type message to the list for writing to disk eventually
        /// </summary>
        /// <param name="msg"></param>
        public void Add(IMessage msg)
        {
            if (msg == null) {
                throw new ArgumentNullException("msg");
            }

            if (messages == null) {
                messages = new List<IMessage>();
            }
            messages.Add(msg);
        }

        /// <summary>
        /// Adds a range of messages to the messages collection
        /// </summary>
        /// <param name="messages"></param>
        public void AddRange(ICollection<IMessage> messages)
        {
            if (messages == null) { 
                throw new ArgumentNullException("messagess");
            }

            if (this.messages == null) { 
                this.messages = new List<IMessage>();
            }

            // An empty collection still leaves the list created, so the log then holds an empty
            // message array.
            if (messages.Count > 0) { 
                this.messages.AddRange(messages);
            }
        }

        /// <summary>
        /// Actual write method, called at the end of the program's run; the destructor, where
        /// exceptions are thrown quietly, only writes a log that was not written then
        /// </summary>
        internal void Write() 
        {
            GC.SuppressFinalize(this);
            // A writer made by the protected constructor has no path and writes nothing.
            if (!string.IsNullOrEmpty(logPath)) {
                // StreamWriter overwrites any existing file at this path.
                using (System.IO.TextWriter outWriter = new System.IO.StreamWriter(logPath)) { 
                    XmlSerializer serializer = new XmlSerializer(GetType());
                    serializer.Serialize(outWriter, this);
                }
            }
        }
    }
}
