/*
 * Collects messages in memory and saves them as XML by serializing the writer itself. The document
 * has Application_Log as its root and holds the error count, the warning count and the message
 * list. Write creates or overwrites the file at the path given to the constructor, and if Write is
 * never called, the finalizer makes one attempt.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace LorlaVex.ASAP2
{
	[XmlRoot("Application_Log")]
	public class XmlMessageWriter : IMessageCollector
	{
		private List<IMessage> messages;

		private string logPath;

		public XmlMessageWriter(string path)
		{
			if (String.IsNullOrEmpty(path))
			{
				throw new ArgumentNullException("path");
			}

			logPath = path;
		}

		protected XmlMessageWriter()
		{
		}

		~XmlMessageWriter()
		{
			// Only reached when Write was never called, because Write suppresses finalization.
			// A log that cannot be written is dropped here, as an exception would end the process.
			try
			{
				Write();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Counted anew on each read. The empty setter lets XmlSerializer emit the count, since it
		/// writes only read/write properties, and any value assigned is discarded.
		/// </summary>
		public int Errors
		{
			get
			{
				int errors = 0;

				if (messages != null)
				{
					foreach (IMessage m in messages)
					{
						if (m.Category == MessageCategory.Error)
						{
							errors++;
						}
					}
				}

				return errors;
			}
			set { }
		}

		public int Warnings
		{
			get
			{
				int warnings = 0;

				if (messages != null)
				{
					foreach (IMessage m in messages)
					{
						if (m.Category == MessageCategory.Warning)
						{
							warnings++;
						}
					}
				}

				return warnings;
			}
			set { }
		}

		/// <summary>
		/// Declared as object[] with Message as the item type, so each entry must be a Message
		/// instance for the serializer to write it as an element.
		/// </summary>
		[XmlArray, XmlArrayItem(Type = typeof(Message))]
		public object[] Messages
		{
			get 
			{ 
				return messages == null ? (new Message[] { }) : messages.ToArray(); 
			}
			set { }
		}

		public void Add(IMessage msg)
		{
			if (msg == null)
			{
				throw new ArgumentNullException("msg");
			}

			// the messages member is lazily instantiated
			if (messages == null)
			{
				messages = new List<IMessage>();
			}

			messages.Add(msg);
		}

		/// <summary>
		/// Null is rejected, but an empty collection still creates the list.
		/// </summary>
		public void AddRange(ICollection<IMessage> messages)
		{
			if (messages == null)
			{
				throw new ArgumentNullException("messagess");
			}

			// the messages member is lazily instantiated
			if (this.messages == null)
			{
				this.messages = new List<IMessage>();
			}

			if (messages.Count > 0)
			{
				this.messages.AddRange(messages);
			}
		}

		public void Write()
		{
			// Suppressed first, so the finalizer never writes a second time, even if serialization
			// below throws.
			GC.SuppressFinalize(this);
			if (!String.IsNullOrEmpty(logPath))
			{
				using (TextWriter w = new StreamWriter(logPath))
				{
					XmlSerializer x = new XmlSerializer(GetType());
					x.Serialize(w, this);
				}
			}
		}
	}
}
