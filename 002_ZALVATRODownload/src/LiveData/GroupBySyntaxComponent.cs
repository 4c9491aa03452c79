using System;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.LiveData
{
	/// <summary>
	/// <see cref="GroupByCriterion"/> implementation where value is determined by a
	/// <see cref="SyntaxComponent"/> value from <see cref="LiveDataContainer"/>.
	/// </summary>
	class GroupBySyntaxComponent : GroupByCriterion
	{
		/// <summary>
		/// Defines value of group.
		/// </summary>
		/// <value>Markup component.</value>
		public SyntaxComponent Component { get; }

		/// <summary>
		/// Initializes new instance of <see cref="GroupBySyntaxComponent"/>.
		/// </summary>
		/// <param name="component">Value provider.</param>
		/// <exception cref="ArgumentNullException"><b>component</b> is <c>null</c>.</exception>
		public GroupBySyntaxComponent(SyntaxComponent component)
		{
			Component = component ?? throw new ArgumentNullException(nameof(component));
		}

		/// <inheritdoc />
		public override string? Value(LiveDataContainer container)
		{
			// The column is only a scratch ref argument for the component; it starts at -1 on
			// every call, so no position carries over between group values.
			int column = -1;

			return Component.Value(container, ref column);
		}
	}
}
