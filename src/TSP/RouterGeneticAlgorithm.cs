/*
 * Evolves routes through a city network with a genetic algorithm in which every route has a fixed
 * start city and end city. populateGenpool builds a first pool of random, validated routes. Each
 * nextGenpool call breeds children from adjacent pairs with an order-preserving crossover, adds
 * them to their parents and sorts the pool, applies random swap mutations, and trims the pool back
 * to the population size. Every route kept is wrapped in a GenoRoute together with the distance
 * ValidateRoute returned for it, and routes that fail validation are dropped rather than repaired.
 * The population and crossover steps also return a text log.
 */
using App.Routing;
using static TSP.CityNetwork;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TSP
{
	public static partial class RouterGeneticAlgorithm
	{

		public static System.Random Random 
		{
			get
			{
				return RouteSupportHelpers.Generator;
			}
		}

		/// <summary>
		/// Exchanges two entries in place; when x equals y the array is left as it was.
		/// </summary>
		public static void swap<T>(T[] array, int x, int y)
		{
			var obj = array[x];
			array[x] = array[y];
			array[y] = obj;
		}

		/// <summary>
		/// Swaps each position i with a random position from i to the end (Next excludes its upper
		/// bound), which gives every ordering the same chance.
		/// </summary>
		public static void shuffle<T>(T[] array)
		{
			for (int i = 0; i < array.Length; i++)
			{
				RouterGeneticAlgorithm.swap(array, i, RouterGeneticAlgorithm.Random.Next(i, array.Length));
			}
		}

		/// <summary>
		/// Draws random permutations of all city indices until ValidateRoute accepts one, so the
		/// result visits each city once, starts at cityfrom and ends at cityto.
		/// </summary>
		public static int[] randRoute(CityNet citynet, int cityfrom, int cityto)
		{
            while (true)
            {
                int[] array = Enumerable.Range(0, citynet.CityCount).ToArray();
                shuffle(array);
                swap(array, Array.IndexOf(array, cityfrom), 0);
                // cityto is looked up after the start has already moved, so placing it at the end
                // leaves index 0 alone unless both cities are the same.
                swap(array, Array.IndexOf(array, cityto), array.Length - 1);
                if (citynet.ValidateRoute(array).Item1)
                {
                    return array;
                }
            }
        }

		/// <summary>
		/// Builds a new array with the entries at x and y exchanged and leaves the input untouched,
		/// unlike swap.
		/// </summary>
		public static T[] swapMutate<T>(T[] array, int x, int y)
		{
			var ret = array.Select((v, i) =>
			{
				if (i == x)
				{
					return array[y];
				}
				if (i == y)
				{
					return array[x];
				}
				return v;
			});

			return ret.ToArray();
		}

		/// <summary>
		/// Each route has a chance of probability to be replaced by a copy with two inner cities
		/// swapped. A mutant that fails validation is dropped together with its parent, so the pool
		/// can shrink. Routes that are not mutated pass through as the same objects.
		/// </summary>
		public static GenoRoute[] mutateGenepool(CityNet citynet, GenoRoute[] genepool, double probability)
		{
			return genepool.SelectMany(i => 
			{
				if ((RouterGeneticAlgorithm.Random.NextDouble() < probability))
				{
					int rlength = i.Route.Length - 1;
					// Swap positions fall in 1..Length-2 because Next excludes its upper bound, so
					// the start and end cities never move. Both picks may be equal, which leaves
					// the route unchanged.
					int[] mroute = swapMutate(i.Route, RouterGeneticAlgorithm.Random.Next(1, rlength), RouterGeneticAlgorithm.Random.Next(1, rlength));
					var validation = citynet.ValidateRoute(mroute);
					bool vroute = validation.Item1;
					double droute = validation.Item2;
					// The mutant's distance comes from the new validation, since the parent's
					// distance no longer applies.
					return (vroute) ? new[] { new GenoRoute(new Tuple<int[], double>(mroute, droute)) } : new GenoRoute[0];
				}
					return new[] { i };

			}).ToArray<GenoRoute>();
		}



		public static FSharpFunc<GenoRoute[], GenoRoute[]> sortbyDistance
		{
			get
			{
				return RouteSupportHelpers.RouteOperator;
			}
		}

		/// <summary>
		/// When the pool is over cap, keeps the first cap routes of the sorted pool; for example,
		/// 12 routes with cap 10 keep the first 10 after sorting. At or under cap, the same array
		/// comes back unsorted. A negative cap yields an empty pool.
		/// </summary>
		public static GenoRoute[] trimGenepool(GenoRoute[] genepool, int cap)
		{
			if (genepool.Length > cap)
			{
				GenoRoute[] sortedpool = RouterGeneticAlgorithm.sortbyDistance.Invoke(genepool);
				return Enumerable.Range(0, Math.Max(cap, 0)).Select(i =>
				{
					return sortedpool[i];
				}).ToArray<GenoRoute>();
			}
			return genepool;
		}

		/// <summary>
		/// Writes each city as {n}- and then the distance; for example, route 0,2,1 with distance
		/// 3.5 gives "{0}-{2}-{1}-| 3.5".
		/// </summary>
		public static string verboseRoute(GenoRoute genoroute)
		{
			string str = "";
			int[] array = genoroute.Route;
			for (int i = 0; i < array.Length; i++)
			{
				int city = array[i];
				str = str + ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<int, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int, string>, Unit, string, string, int>("{%A}-")).Invoke(city);
			}
			return str + ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<double, string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<double, string>, Unit, string, string, double>("| %A")).Invoke(genoroute.Distance);
		}

		/// <summary>
		/// Produces one verboseRoute line per route, each ended by a newline; an empty pool gives
		/// an empty string.
		/// </summary>
		public static string verbosePool(GenoRoute[] genepool)
		{
			string str = "";
			GenoRoute[] array = genepool;
			for (int i = 0; i < array.Length; i++)
			{
				GenoRoute route = array[i];
				str = str + RouterGeneticAlgorithm.verboseRoute(route) + "\n";
			}
			return str;
		}

		/// <summary>
		/// Walks a from the front. A city in a is copied to the child, and each -1 slot takes the
		/// next city of b in order. For a = [-1,5,7,-1] and b = [3,9] the child is [3,5,7,9]. b
		/// must hold at least as many cities as a has -1 slots, because Head fails on an empty
		/// list.
		/// </summary>
		public static FSharpList<int> cxover(FSharpList<int> a,FSharpList<int> b)
		{
			Func<FSharpList<int>, FSharpList<int>, FSharpList<int>, FSharpList<int>> func = null;
			func = ((FSharpList<int> child, FSharpList<int> suba, FSharpList<int> fillb) => (suba.Length != 0) ? ((suba.Head != -1) ? func(Operators.op_Append(child, FSharpList<int>.Cons(suba.Head, FSharpList<int>.Empty)), suba.Tail, fillb) : func(Operators.op_Append(child, FSharpList<int>.Cons(fillb.Head, FSharpList<int>.Empty)), suba.Tail, fillb.Tail)) : child);
			return func(FSharpList<int>.Empty, a, b);
		}

		/// <summary>
		/// Order crossover: a random slice of A stays in place, and the other slots take B's
		/// remaining cities in B's order. Both cut points are at least 1 and below Length-2, so the
		/// first and last slots always come from B, and a child of parents that share start and end
		/// cities keeps them. Routes need at least three cities, because Next rejects an upper
		/// bound below its lower bound.
		/// </summary>
		public static Tuple<int[], string> cxoverRoutes(GenoRoute grouteA, GenoRoute grouteB)
		{
			FSharpList<int> rangeA = ListModule.Sort(FSharpList<int>.Cons(RouterGeneticAlgorithm.Random.Next(1, grouteA.Route.Length - 2), FSharpList<int>.Cons(RouterGeneticAlgorithm.Random.Next(1, grouteA.Route.Length - 2), FSharpList<int>.Empty)));
			FSharpList<int> subsetA = SeqModule.ToList(Enumerable.Range(0, grouteA.Route.Length).Select(i =>
			{
				if (i >= rangeA[0] && i <= rangeA[1])
				{
					return grouteA.Route[i];
				}
				return -1;
			}));
			// Removes every city of B already kept from A; -1 never matches a city index.
			FSharpList<int> subsetB = SeqModule.ToList(grouteB.Route.Where(i =>
			{
				return !ListModule.Exists(FSharpFunc<int, bool>.FromConverter(x => x == i), subsetA);
			}));
			// For A = [0,3,1,4,2,5], B = [0,2,4,1,3,5] and cuts 2 and 3, subsetA is
			// [-1,-1,1,4,-1,-1], subsetB is [0,2,3,5] and the child is [0,2,1,4,3,5].
			FSharpList<int> child = RouterGeneticAlgorithm.cxover(subsetA, subsetB);
			string text = "";
			text = text + ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<int[], FSharpFunc<int[], FSharpFunc<FSharpList<int>, FSharpFunc<FSharpList<int>, FSharpFunc<FSharpList<int>, string>>>>>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int[], FSharpFunc<int[], FSharpFunc<FSharpList<int>, FSharpFunc<FSharpList<int>, FSharpFunc<FSharpList<int>, string>>>>>, Unit, string, string, Tuple<int[], int[], FSharpList<int>, FSharpList<int>, FSharpList<int>>>("GRouteA: %A\nGRouteB: %A\n SubsA: %A\n FillB: %A\n Child: %A\n\n")).Invoke(grouteA.Route).Invoke(grouteB.Route).Invoke(subsetA).Invoke(subsetB).Invoke(child);
			int[] item = child.ToArray();
			return new Tuple<int[], string>(item, text);
		}

		/// <summary>
		/// Crosses entries 0 and 1, then 2 and 3, and so on, so an odd last route has no partner;
		/// with 7 routes, 3 children are tried. Valid children are added after all the parents and
		/// the combined pool is sorted, so the pool grows by up to half.
		/// </summary>
		public static Tuple<GenoRoute[], string> cxoverGenePool(CityNet citynet, GenoRoute[] genepool, int population)
		{
			string verbose = "";
			int num = (genepool.Length % 2 == 0) ? (genepool.Length / 2) : ((genepool.Length - 1) / 2); //consider odd numbers
			int routePairs = num;
			GenoRoute[] children = Enumerable.Range(0, routePairs).Select(i =>
			{
				var crossover = cxoverRoutes(genepool[i * 2], genepool[i * 2 + 1]);
				string verb = crossover.Item2;
				int[] child = crossover.Item1;
				// The log grows pair by pair, in order, as ToArray runs the Select.
				verbose = verbose + verb;
				var validation = citynet.ValidateRoute(child);
				bool valid = validation.Item1;
				double distance = validation.Item2;
				if (valid)
				{
					return new GenoRoute(new Tuple<int[], double>(child, distance));
				}
				return null;
			}).Where(route => route != null).ToArray<GenoRoute>();
			return new Tuple<GenoRoute[], string>(RouterGeneticAlgorithm.sortbyDistance.Invoke(SeqModule.ToArray<GenoRoute>(SeqModule.Append<GenoRoute>(genepool, children))), verbose);
		}

		/// <summary>
		/// Runs one generation: crossover and sort, then mutation, then a trim back to population.
		/// Only the crossover log is returned.
		/// </summary>
		public static Tuple<GenoRoute[], string> nextGenpool(CityNet citynet, GenoRoute[] genepool, int population, double probability)
		{
			string text = "";
			var crossover = RouterGeneticAlgorithm.cxoverGenePool(citynet, genepool, population);
			string item = crossover.Item2;
			GenoRoute[] item2 = crossover.Item1;
			// Mutation runs after the sort, so when the pool is over population, trimGenepool
			// sorts it again and chooses survivors by their mutated distances.
			GenoRoute[] item3 = RouterGeneticAlgorithm.trimGenepool(RouterGeneticAlgorithm.mutateGenepool(citynet, item2, probability), population);
			text += item;
			return new Tuple<GenoRoute[], string>(item3, text);
		}

		/// <summary>
		/// Builds population random routes (none for a negative count). With detail set, the log
		/// gets a header with the city count and pool size, followed by a dump of every route.
		/// </summary>
		public static Tuple<GenoRoute[], string> populateGenpool(CityNet citynet, int cfrom, int cto, int population, bool detail)
		{
			string text = "";
			int[][] randpool = Enumerable.Range(0, Math.Max(population, 0)).Select(i =>
			{
				return RouterGeneticAlgorithm.randRoute(citynet, cfrom, cto);
			}).ToArray<int[]>();
			if (detail)
			{
				FSharpFunc<int, FSharpFunc<int, string>> format = ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<int, FSharpFunc<int, string>>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int, FSharpFunc<int, string>>, Unit, string, string, Tuple<int, int>>("\n Formulated GA Population - Cities: %A, Genepool: %A\n"));
				int cityCount = citynet.Cities.Length;
				text = text + format.Invoke(cityCount).Invoke(randpool.Length);
				text += ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<int[][], string>>(new Microsoft.FSharp.Core.PrintfFormat<FSharpFunc<int[][], string>, Unit, string, string, int[][]>("%A\n")).Invoke(randpool);
			}
			// randRoute returns only validated routes, so this pass is there to get each route's
			// distance.
			GenoRoute[] genepool = randpool.Select(route =>
			{
				var validation = citynet.ValidateRoute(route);
				bool valid = validation.Item1;
				double distance = validation.Item2;
				if (valid)
				{
				return new GenoRoute(new Tuple<int[], double>(route, distance));
				}
				return null;
			}).Where(genoRoute => genoRoute != null).ToArray<GenoRoute>();
			return new Tuple<GenoRoute[], string>(genepool, text);
		}

		public partial class GenoRoute
		{
			/// <summary>
			/// The city sequence. The constructor stores the tuple's array itself rather than a
			/// copy, and Route hands out that same reference.
			/// </summary>
			internal int[] route;

			/// <summary>
			/// The distance ValidateRoute gave when this route was built.
			/// </summary>
			internal double distance;

			public GenoRoute(Tuple<int[], double> tuple)
			{
				this.route = tuple.Item1;
				this.distance = tuple.Item2;
			}

			public int[] Route
			{
			get
				{
			return this.route;
				}
			}

			public double Distance
			{
			get
				{
			return this.distance;
				}
			}
		}

		/// <summary>
		/// Projection that gives a route's distance.
		/// </summary>
		public class GetDistance : FSharpFunc<GenoRoute, double>
		{
			public override double Invoke(GenoRoute genoroute)
			{
				return genoroute.Distance;
			}
		}

		/// <summary>
		/// Sorts a GenoRoute array by the projection, smallest first, into a new array.
		/// </summary>
		public class SortByProjection : FSharpFunc<GenoRoute[], GenoRoute[]>
		{
			internal FSharpFunc<GenoRoute, double> projection;

			public SortByProjection(FSharpFunc<GenoRoute, double> projection)
			{
				this.projection = projection;
			}

			public override GenoRoute[] Invoke(GenoRoute[] genepool)
			{
				return ArrayModule.SortBy(this.projection, genepool);
			}
		}
	}
}
