/// <summary>
/// Returns a circle's circumference from its radius, storing each result in a field.
/// </summary>
public class Calculate
{
    private double circ = 0;
    public double Circumference(double radius)
    {
	// Example: radius 1 gives 2π, about 6.283.
	circ = 2 * System.Math.PI * radius;
	return circ;
    }
}
