/*
 * Event data carrying a message type, caption and text, fixed at construction because every setter
 * is private.
 */
using System;
using Utils.Enums;

namespace EntryPoint
{
    public class CheckProcessShowMessage: CheckProcessEventArgs
    {
		#region Properties

		private CheckProcessMessageType _type;
		public CheckProcessMessageType Type
		{
			get { return _type; }
			private set { _type = value; }
		}

		private string _caption;
		public string Caption
		{
			get { return _caption; }
			private set { _caption = value; }
		}

		private string _text;
		public string Text
		{
			get { return _text; }
			private set { _text = value; }
		}

		#endregion

		/// <summary>
		/// Stores the arguments as given, with no checks, so a null caption or text reaches readers
		/// unchanged.
		/// </summary>
		public CheckProcessShowMessage(CheckProcessMessageType type, string caption, string text)
		{
			Type = type;
			Caption = caption;
			Text = text;
		}
	}
}
