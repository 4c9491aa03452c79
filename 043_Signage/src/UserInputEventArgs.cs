/*
 * Event payload pairing a Content with its QueryContainer arguments, both fixed at construction.
 */
using System;
using ContentManager.DataModel;

namespace Signage {
	public class UserInputEventArgs : EventArgs {
		public readonly Content Content;
		public readonly QueryContainer Arguments;

		public UserInputEventArgs(Content content, QueryContainer arguments) {
			this.Content = content;
			this.Arguments = arguments;
		}
	}
}
