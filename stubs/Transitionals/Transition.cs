// Stand-in for Transitionals.Transition and Transitionals.ElementEventArgs (the Transitionals WPF transition library,
// not served by any registry). Called members only, written from PanelTransitioner. The transition is a plain cut:
// BeginTransition asks for the new element to be added and the old one hidden, then reports completion.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Transitionals
{
    public class ElementEventArgs : EventArgs
    {
        public ElementEventArgs(UIElement element)
        {
            Element = element;
        }

        public UIElement Element { get; }
    }

    public abstract class Transition : DependencyObject
    {
        public class CompletedEventArgs : EventArgs
        {
            public CompletedEventArgs(UIElement oldContent, UIElement newContent)
            {
                OldContent = oldContent;
                NewContent = newContent;
            }

            public UIElement OldContent { get; }
            public UIElement NewContent { get; }
        }

        public Duration Duration { get; set; } = new Duration(TimeSpan.FromSeconds(1));

        public event EventHandler<ElementEventArgs> AddRequested;
        public event EventHandler<ElementEventArgs> RemoveRequested;
        public event EventHandler<ElementEventArgs> HideRequested;
        public event EventHandler<CompletedEventArgs> Completed;

        public void BeginTransition(Panel container, UIElement oldContent, UIElement newContent)
        {
            if (newContent != null)
                AddRequested?.Invoke(this, new ElementEventArgs(newContent));
            if (oldContent != null)
                HideRequested?.Invoke(this, new ElementEventArgs(oldContent));
            Completed?.Invoke(this, new CompletedEventArgs(oldContent, newContent));
        }
    }
}
