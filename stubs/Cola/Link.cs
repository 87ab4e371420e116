// Stands in for the Cola constraint-layout library (not served), with only the members DiagramColaAdapter calls.
namespace Cola
{
    /// <summary>A spring between two nodes: ideal length and weight.</summary>
    public class Link<T>
    {
        public T source, target;
        public double length = 20;
        public double weight = 1;
        public bool isVirtual;

        public Link(T source, T target)
        {
            this.source = source;
            this.target = target;
        }
    }
}
