/*
 * Shapes give their area through one interface; the circle uses 3.14 for pi, so R = 2 gives 12.56.
 */
namespace Sample
{
    public interface IShape { double Area(); }
    public abstract class Shape : IShape { public abstract double Area(); }
    public class Circle : Shape { public double R; public override double Area() => 3.14 * R * R; }
    public class Square : Shape { public double A; public override double Area() => A * A; }
}
