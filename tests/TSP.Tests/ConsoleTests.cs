using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace TSP.Tests
{
    /// <summary>
    /// Commands typed at the prompt of TSP.Main.main. Console and Main's fields are process-wide,
    /// so every test that types at the prompt stays in this class.
    /// </summary>
    public class ConsoleTests
    {
        static readonly string Matrix = WriteMatrix();

        static string WriteMatrix()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllText(System.IO.Path.Combine(dir, "FILE.txt"),
                "0 7 3 9 4 8\n7 0 5 2 6 3\n3 5 0 8 1 9\n9 2 8 0 7 4\n4 6 1 7 0 5\n8 3 9 4 5 0\n");
            return System.IO.Path.Combine(dir, "FILE");
        }

        /// <summary>
        /// Types "extract FILE", the lines and "exit"; item 0 is what extract printed, item i what
        /// lines[i - 1] printed.
        /// </summary>
        static string[] Run(params string[] lines)
        {
            var output = new StringWriter();
            Console.SetIn(new StringReader(string.Join("\n", lines.Prepend("extract " + Matrix).Append("exit")) + "\n"));
            Console.SetOut(output);
            Assert.Equal(0, Main.main(new string[0]));
            return output.ToString().Split("\n> ").Skip(1).ToArray();
        }

        /// <summary>
        /// The routes printed in text, each checked to hold the six cities once from City0 to City5.
        /// </summary>
        static string[] Pool(string text)
        {
            string[] pool = text.Split('\n').Where(line => line.StartsWith("{")).ToArray();
            foreach (string line in pool)
            {
                int[] cities = Regex.Matches(line, @"\{(\d+)\}").Select(m => int.Parse(m.Groups[1].Value)).ToArray();
                Assert.Equal(0, cities[0]);
                Assert.Equal(5, cities[^1]);
                Assert.Equal(Enumerable.Range(0, 6), cities.Order());
            }
            return pool;
        }

        static double Distance(string route) =>
            double.Parse(Regex.Match(route, @"\| ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

        static void AssertShortestFirst(string[] pool) =>
            Assert.Equal(pool.Select(Distance).Order(), pool.Select(Distance));

        [Fact]
        public void ExtractListsTheCitiesAndPaths()
        {
            string[] output = Run("extract", Matrix + "-missing");
            Assert.Contains(" [ name = \"City5\" ]\n 6 total cities", output[0]);
            Assert.Contains(" [ \"City0\" >> \"City1\" = 7.0 ]", output[0]);
            Assert.Contains(" 30 total paths", output[0]);
            Assert.Contains(" build successful", output[0]);
            Assert.Contains(" Filename: ", output[1]);
            Assert.Contains(" build unsuccessful", output[1]);
        }

        [Fact]
        public void PopgenListsRoutesShortestFirst()
        {
            string[] output = Run("popgen 0 5 6", "popgen 0");
            string[] pool = Pool(output[1]);
            Assert.Equal(6, pool.Length);
            AssertShortestFirst(pool);
            Assert.Contains(" Best: " + pool[0] + " \n", output[1]);
            Assert.StartsWith(" popgen [from:int] [to:int] [population:int] [verb:\"-v\"]", output[2]);
        }

        static double Best(string text) => Distance(Regex.Match(text, " Best: .*").Value);

        [Fact]
        public void NextgenKeepsThePopulationAndTheBest()
        {
            string[] output = Run("popgen 0 5 8", "nextgen 6 0.5", "nextgen 6 0.5", "nextgen 6");
            for (int i = 2; i <= 3; i++)
            {
                string[] pool = Pool(output[i]);
                // No route is dropped on a full matrix, so the pool is cut to exactly the population.
                Assert.Equal(6, pool.Length);
                AssertShortestFirst(pool);
                Assert.True(Best(output[i]) <= Best(output[i - 1]));
            }
            Assert.Equal(" nextgen [population:int] [mutateprobability:double]", output[4]);
        }

        [Fact]
        public void BestShowsThePoolsFirstRoute()
        {
            string[] output = Run("popgen 0 5 6", "best");
            Assert.Equal(" Best: " + Pool(output[1])[0] + " \n", output[2]);
        }

        [Fact]
        public void TestcxoverPrintsTheChildOfTwoRoutes()
        {
            string[] output = Run("popgen 0 5 6", "testcxover 0 1", "testcxover 0");
            Assert.StartsWith("GRouteA: [|0; ", output[2]);
            Assert.Matches(@" Child: \[0; (\d; ){4}5\]\n\n \{0\}-(\{\d\}-){4}\{5\}-\| [\d.]+ valid$", output[2]);
            Assert.Equal(" testcxover [genoroute1:int] [genoroute2:int]", output[3]);
        }

        [Fact]
        public void TestmutatePrintsThePoolBeforeAndAfter()
        {
            string[] output = Run("popgen 0 5 30", "testmutate 1.0", "testmutate");
            string[] parts = output[2].Split(" after mutation");
            string[] before = Pool(parts[0]), after = Pool(parts[1]);
            Assert.Equal(30, before.Length);
            // Every mutant is valid on a full matrix, so none is dropped.
            Assert.Equal(30, after.Length);
            // Any city between the ends can move, the fourth and fifth too.
            Assert.Contains(Enumerable.Range(0, 30), i => !before[i].Split('-')[3..5].SequenceEqual(after[i].Split('-')[3..5]));
            Assert.EndsWith("\ntestmutate [probability:double]", output[3]);
        }

        [Fact]
        public void UnknownCommandPrintsTheUsage()
        {
            string usage = Run("route")[1];
            Assert.StartsWith(" extract [filename:string]\n popgen ", usage);
            Assert.EndsWith(" testmutate [probability:double]\n exit", usage);
        }
    }
}
