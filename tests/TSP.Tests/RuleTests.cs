/*
 * Checks the network builder, route validator, file extractor and the genetic algorithm's
 * crossover and trim rules by calling them directly, not through the prompt. Each test builds its
 * own input, such as a three-city matrix, a temporary file or hand-made GenoRoutes.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;
using static TSP.RouterGeneticAlgorithm;

// RouterGeneticAlgorithm's one Random is not safe across threads.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TSP.Tests
{
    public class RuleTests
    {
        static CityNetwork.CityNet Network()
        {
            var citynet = new CityNetwork.CityNet();
            // Each row holds the costs out of one city and a zero adds no leg, which leaves the
            // one-way ring 0→1 (2), 1→2 (3), 2→0 (4).
            Assert.True(citynet.BuildFrom2DArray(new[] { new[] { 0.0, 2, 0 }, new[] { 0.0, 0, 3 }, new[] { 4.0, 0, 0 } }));
            return citynet;
        }

        [Fact]
        public void BuildFrom2DArrayLeavesOutZerosAndSelfLoops()
        {
            var citynet = Network();
            Assert.Equal(3, citynet.CityCount);
            Assert.Equal(new[] { "City0-City1", "City1-City2", "City2-City0" }, citynet.Paths.Select(p => p.From.Name + "-" + p.To.Name));
            // Rows of unequal length make the build fail.
            Assert.False(citynet.BuildFrom2DArray(new[] { new[] { 0.0, 2 }, new[] { 1.0, 0, 3 } }));
        }

        [Fact]
        public void ValidateRouteFlagsAMissingLeg()
        {
            var citynet = Network();
            Assert.Equal(Tuple.Create(true, 5.0), citynet.ValidateRoute(new[] { 0, 1, 2 }));
            // There is no City1 to City0 leg, so the route fails with only the first leg's 2
            // counted.
            Assert.Equal(Tuple.Create(false, 2.0), citynet.ValidateRoute(new[] { 0, 1, 0 }));
        }

        [Fact]
        public void ExtractTSPFailsOnANumberItCannotParse()
        {
            string file = System.IO.Path.Combine(Directory.CreateTempSubdirectory().FullName, "bad");
            File.WriteAllText(file + ".txt", "0 1\nx 0\n");
            // The name goes in without .txt, as it is typed at the prompt.
            Assert.Equal("Failed", FileHandler.ExtractTSP(file).Item1);
        }

        [Fact]
        public void CxoverRoutesKeepsEachCityOnceAndTheEnds()
        {
            var a = new GenoRoute(Tuple.Create(new[] { 0, 3, 1, 5, 2, 4, 6 }, 0.0));
            var b = new GenoRoute(Tuple.Create(new[] { 0, 5, 4, 3, 2, 1, 6 }, 0.0));
            // Crossover is random, so several children are checked.
            for (int i = 0; i < 20; i++)
            {
                int[] child = cxoverRoutes(a, b).Item1;
                Assert.Equal(0, child[0]);
                Assert.Equal(6, child[^1]);
                Assert.Equal(Enumerable.Range(0, 7), child.Order());
            }
        }

        [Fact]
        public void TrimGenepoolKeepsTheShortest()
        {
            GenoRoute[] pool = new[] { 5.0, 1, 4, 2, 3 }.Select(d => new GenoRoute(Tuple.Create(new int[0], d))).ToArray();
            // Cutting 5, 1, 4, 2, 3 down to two keeps 1 and then 2.
            Assert.Equal(new[] { 1.0, 2 }, trimGenepool(pool, 2).Select(r => r.Distance));
        }
    }
}
