/*
 * Base classes for content controls that own a single adorner. DecoratorBase holds the adorner and
 * removes it when the control unloads. DecoratorToggleBase<T> builds it on demand through the
 * subclass's Create and shows or hides it as the ShowDecorator dependency property changes. The
 * adorner is created on the first switch to true, added hidden, then made visible. While it
 * exists, later switches only flip its Visibility.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace ContentManager.UI.Wpf.Controls
{
    public abstract class DecoratorBase : ContentControl
    {
        protected DecoratorBase()
        {
            // Unloading removes the adorner and clears the reference, so the next ShowDecorator
            // change to true after a reload creates and adds a new instance.
            Unloaded += This_Unloaded;
        }

        protected Adorner Adorner { get; set; }

        private void This_Unloaded(object sender, RoutedEventArgs e)
        {
            if (Adorner != null)
            {
                this.RemoveAdorner(Adorner);
                Adorner = null;
            }
        }
    }



    public abstract class DecoratorToggleBase<T> : DecoratorBase
        where T: AdornerBase
    {
        public static readonly DependencyProperty ShowDecoratorProperty = DependencyProperty.Register(
            "ShowDecorator",
            typeof(bool),
            typeof(DecoratorToggleBase<T>),
            new FrameworkPropertyMetadata(false));

        protected abstract T Create();

        public bool ShowDecorator
        {
            get { return (bool)GetValue(ShowDecoratorProperty); }
            set { SetValue(ShowDecoratorProperty, value); }
        }

        public T TypedAdorner { get; private set; }

        protected void CreateAdorner()
        {
            if (Adorner == null)
            {
                // Both references point to the same instance. Adorner is what the base class
                // removes on unload, and TypedAdorner gives callers the subclass type T.
                Adorner = TypedAdorner = Create();

                Adorner.Visibility = Visibility.Hidden;
                this.AddAdorner(Adorner, ZIndex);
            }
        }

        /// <summary>
        /// Passed to AddAdorner each time an adorner is added; subclasses override it to change
        /// stacking.
        /// </summary>
        protected virtual int ZIndex => 0;

        private void HideAdorner()
        {
            if (Adorner != null)
            {
                Adorner.Visibility = Visibility.Hidden;
            }
        }

        private void ShowAdorner()
        {
            // validate adorner
            if (Adorner == null)
            {
                CreateAdorner();
                // When reached from OnPropertyChanged, ShowDecorator already holds the new value
                // true, so the new adorner ends up visible.
                Adorner.Visibility = (ShowDecorator) ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                Adorner.Visibility = Visibility.Visible;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // Only ShowDecorator changes are handled here; every other property goes only to the
            // base implementation.
            if (e.Property == ShowDecoratorProperty)
            {
                if ((bool)e.NewValue)
                {
                    ShowAdorner();
                }
                else
                {
                    HideAdorner();
                }
            }
        }
    }
}
