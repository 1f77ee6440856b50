/*
 * Runs the Example program's entry point on scripted console input: a piece number too large for
 * an int must print the hammer usage, and the place and hover commands after it must still run.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace PowerElec.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void Example_AnswersAPieceNumberItCannotReadWithUsageAndGoesOn()
        {
            using var world = new World();
            Console.SetIn(new StringReader("hover 99999999999\nplace PowerElec_Pendant 1 0 0\nhover 1\n"));
            Assembly.Load("Example").EntryPoint.Invoke(null, new object[] { new string[0] });
            string output = world.Log.ToString();
            Assert.Contains("usage: hammer", output);
            Assert.Contains("Pendant Lamp\n  Off", output);
        }
    }
}
