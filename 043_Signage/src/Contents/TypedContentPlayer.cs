using ContentManager.DataModel;

namespace Signage.Contents
{
	/// <summary>
	/// Base class to make it easier for player implementations in this library to have a strongly typed Content property.
	/// </summary>
	public class TypedContentPlayer<T> : ContentPlayer where T : Content
	{
		/// <summary>
		/// Held separately from the base Content so the typed value needs no cast; it is the same
		/// reference passed to the base constructor.
		/// </summary>
		private readonly T _typedContent;

		/// <summary>
		/// Initializes a new instance of the <see cref="TypedContentPlayer{T}"/> class.
		/// </summary>
		public TypedContentPlayer(T content, InitialState state) : base(content, state)
		{
			_typedContent = content;
		}

		/// <summary>
		/// Gets strongly-typed <see cref="Content" />.
		/// </summary>
		public virtual T TypedContent => _typedContent;
	}
}
