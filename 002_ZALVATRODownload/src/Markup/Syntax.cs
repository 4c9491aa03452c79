/*
 * An ordered sequence of markup components. Its value is the text of each component concatenated
 * in order. One index is passed by reference through all of them, so a component can change what
 * later components see. Two instances are equal when they hold equal components in the same order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Base;

namespace ZalvaTro.Download.Markup
{
    public class Syntax
    {
        private readonly List<SyntaxComponent> _components = new List<SyntaxComponent>();

        public IEnumerable<SyntaxComponent> Components => this._components;

        public void Add(SyntaxComponent component)
        {
            if (component == null)
            {
                throw new ArgumentNullException(nameof(component));
            }
            _components.Add(component);
        }

        public string Value(LiveDataContainer container)
        {
            // Starts the shared index at -1 when the caller supplies none.
            int idx = -1;
            return this.Value(container, ref idx);
        }

        public string Value(LiveDataContainer container, ref int index)
        {
            var builder = new StringBuilder();
            foreach (var component in Components)
            {
                var comp = component.Value(container, ref index);
                builder.Append(comp);
            }
            return builder.ToString();
        }

        public override int GetHashCode()
        {
            // Hash is computed over the components, which agrees with the order-sensitive Equals.
            return HashHelper.GetHashCode<SyntaxComponent>(this.Components);
        }

        public override bool Equals(object obj)
        {
            return (obj is Syntax lhs) && lhs.Components.SequenceEqual(this.Components);
        }

        public override string ToString()
        {
            return String.Join("; ", this.Components);
        }
    }
}
