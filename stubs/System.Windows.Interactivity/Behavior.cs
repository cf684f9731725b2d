// Stand-in for the Blend SDK's System.Windows.Interactivity assembly, which no registry here
// serves. It holds only what this library's behaviors use: Behavior<T> with AssociatedObject,
// the OnAttached/OnDetaching they override, and Attach/Detach through which a caller puts a
// behavior on an element and takes it off again.
namespace System.Windows.Interactivity
{
    public abstract class Behavior<T> where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public void Attach(DependencyObject dependencyObject)
        {
            AssociatedObject = (T)dependencyObject;
            OnAttached();
        }

        public void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }
    }
}
