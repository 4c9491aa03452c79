using System;

namespace Signage.Assets
{
	/// <summary>
	/// A generic event argument that carries content obtained from a cached
	/// document, its processed output, and whether that content is valid.
	/// </summary>
	/// <typeparam name="TInput">The type of the input content.</typeparam>
	/// <typeparam name="TOutput">The type of the output content.</typeparam>
	public class ValidationEventArgs<TInput, TOutput> : EventArgs
	{
		/// <summary>
		/// Handlers set Output and may clear IsValid to veto; IsValid starts true, so with no
		/// handler bound the input is accepted with a default Output.
		/// </summary>
		public readonly TInput Input;
		private TOutput _output;
		public TOutput Output
		{
			get { return _output; }
			set { _output = value; }
		}
		public bool IsValid
		{
			get { return _isValid; }
			set { _isValid = value; }
		}
		private bool _isValid = true;

		public ValidationEventArgs(TInput input)
		{
			Input = input;
		}
	}
}
