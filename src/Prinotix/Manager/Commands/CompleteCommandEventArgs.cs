/*
 * Event arguments that carry any object as the result of a completed command.
 */
using System;

namespace Prinotix.Manager.Commands
{
	public class CompleteCommandEventArgs : EventArgs
	{
		public CompleteCommandEventArgs(Object data)
		{
			Data = data;
		}
		public Object Data { get; }
	}

}
