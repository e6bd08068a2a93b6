/*
 * Holds the title, description, default text and callback with state for a keyboard request.
 */
using System;

namespace CaveIn
{
	public class KeyboardInputRequest
	{
		public string title = "";
		public string description = "";
		public string defaultText = "";
		public AsyncCallback callback;
		public object stateObj = "";
	}
}
