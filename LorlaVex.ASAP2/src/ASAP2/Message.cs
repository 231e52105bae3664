/*
 * Holds one log entry made of a category, a text and a time stamp. The category defaults to Error
 * and the stamp to the creation time, and the protected parameterless constructor keeps both
 * defaults.
 */
using System;

namespace LorlaVex.ASAP2
{
	public class Message : IMessage
	{
		MessageCategory category = MessageCategory.Error;
		public MessageCategory Category
		{
			get { return category; }
			set { category = value; }
		}

		DateTime timeStamp = DateTime.Now;
		public DateTime TimeStamp
		{
			get { return timeStamp; }
			set { timeStamp = value; }
		}

		string text = String.Empty;
		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		protected Message()
		{
		}

		/// <param name="cat">the message category</param>
		/// <param name="msg">the message text</param>
		public Message(MessageCategory cat, string msg)
		{
			category = cat;
			text = msg;
		}
	}
}
