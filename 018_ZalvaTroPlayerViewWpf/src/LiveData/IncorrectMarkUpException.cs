/*
 * An exception type with no message or data of its own.
 */
using System;

namespace ZalvaTro.PlayerViewWpf.LiveData
{
	public class IncorrectMarkUpException : Exception
	{
		public IncorrectMarkUpException()
		{
			
		}
	}
}
