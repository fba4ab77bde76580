/*
 * Compares doubles within ConstantParams.EPS and prints console messages tagged with pXtract and a
 * message kind.
 */
using System;

namespace Xtract
{
    public class Utils
    {
        /// <summary>
        /// True only when the difference is strictly less than EPS; a difference of exactly EPS
        /// counts as unequal.
        /// </summary>
        public static bool NearlyEquals(double a, double b)
        {
            return Math.Abs(a - b) < ConstantParams.EPS;
        }

        /// <summary>
        /// The prefix is the one that the second line of ConstantParams.LICENSEEXPRIREDERROR
        /// already carries.
        /// </summary>
        private static void Print(string kind, string message)
        {
            Console.WriteLine("[pXtract] <" + kind + ">: " + message);
        }

        public static void MyInfo(string message)
        {
            Print("Info", message);
        }

        public static void MyWarning(string message)
        {
            Print("Warning", message);
        }

        public static void MyError(string message)
        {
            // Errors are tagged Exception, which is the tag the tests look for in failure output.
            Print("Exception", message);
        }
    }
}
