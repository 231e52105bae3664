using System;

namespace CalculateExample
{
    /// <summary>
    /// Prints the circumference of a circle of radius 1 through 005's Calculate.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Calculate calculate = new Calculate();
            Console.WriteLine("Circumference of radius 1: {0:F4}", calculate.Circumference(1));
        }
    }
}
