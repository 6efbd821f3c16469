/*
 * Models a directed, weighted city graph and scores routes over it. BuildFrom2DArray turns a
 * distance matrix into City objects and Path edges, recording each edge in the network's Paths
 * list and, via Makepath, in its origin city's list. ValidateRoute walks a route of city indices
 * and asks PathExist about each consecutive leg. All collections are immutable F# lists replaced
 * by appending, which keeps insertion order.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Linq;

namespace TSP
{
    public static partial class CityNetwork
    {
        [Serializable]
        public partial class City
        {
            internal FSharpList<Path> paths;

            internal string name;

            public string Name => name;

            public City(string name)
            {
                this.name = name;
                paths = FSharpList<Path>.Empty;
            }

            public void NewNeighbour(Path path)
            {
                // Adds the path only if no entry is equal to it by object.Equals, so registering
                // the same Path twice leaves one entry.
                FSharpFunc<Path, bool> pred = FSharpFunc<Path, bool>.FromConverter((Path x) => object.Equals(x, path));
                FSharpList<Path> list = paths;
                if (!ListModule.Exists(pred, list))
                {
                    paths = ListModule.Append(paths, FSharpList<Path>.Cons(path, FSharpList<Path>.Empty));
                }
            }
        }

        [Serializable]
        public partial class Path
        {
            public Path(Tuple<City, City, double> tuple)
            {
                fromCity = tuple.Item1;
                toCity = tuple.Item2;
                distance = tuple.Item3;
            }

            public Tuple<City, City, double> Tuple => System.Tuple.Create(fromCity, toCity, distance);


            public City From => fromCity;

            public City To => toCity;

            public double Distance => distance;

            internal City toCity;

            internal City fromCity;

            internal double distance;
            /// <summary>
            /// Registers the edge only on its origin city, so each city knows its outgoing edges
            /// and not its incoming ones.
            /// </summary>
            public void Makepath()
            {
                From.NewNeighbour(this);
            }
        }

        [Serializable]
        public partial class CityNet
        {
            internal FSharpList<City> cities;

            internal FSharpList<Path> paths;

            public FSharpList<City> Cities => cities;

            public FSharpList<Path> Paths => paths;

            public int CityCount => cities.Length;

            public CityNet()
            {
                cities = FSharpList<City>.Empty;
                paths = FSharpList<Path>.Empty;
            }

            public void AddCity(string cityname)
            {
                // Names are unique, so an AddCity call with an existing name is ignored.
                FSharpFunc<City, bool> pred = FSharpFunc<City, bool>.FromConverter((City x) => string.Equals(x.Name, cityname));
                FSharpList<City> list = cities;
                if (!ListModule.Exists(pred, list))
                {
                    cities = ListModule.Append(cities, FSharpList<City>.Cons(new City(cityname), FSharpList<City>.Empty));
                }
            }

            public bool BuildFrom2DArray(double[][] array)
            {
                // The lists are cleared first; if an exception occurs later, whatever was added
                // before it stays in place.
                cities = FSharpList<City>.Empty;
                paths = FSharpList<Path>.Empty;
                try
                {
                    int num = 0;
                    // The city count comes from the first row's length, and the do-while runs num
                    // from 0 through num2 inclusive, so three columns give City0, City1 and City2.
                    // An empty outer array throws here, giving false.
                    int num2 = array[0].Length - 1;
                    if (num2 >= num)
                    {
                        do
                        {
                            string cityname = "City" + num.ToString();
                            AddCity(cityname);
                        }
                        while (num++ != num2);
                    }
                     
                    // A row longer than the first row, or more rows than columns, indexes past the
                    // city list and throws, which is caught as false.
                    for (int y0 = 0; y0 < array.Length; y0++)
                    {
                        int num3 = 0;
                        num2 = array[y0].Length - 1;
                        if (num2 >= num3)
                        {
                            do
                            {
                                Path path = new Path(Tuple.Create(cities[y0], cities[num3], array[y0][num3]));
                                City from = path.From;
                                City to = path.To;
                                // Diagonal entries and zero distances mean no edge: [[0,5],[3,0]]
                                // gives City0 to City1 at 5 and City1 to City0 at 3.
                                if (!object.Equals(from, to) && path.Distance != 0.0)
                                {
                                    path.Makepath();
                                    paths = ListModule.Append(paths, FSharpList<Path>.Cons(path, FSharpList<Path>.Empty));
                                }
                            }
                            while (num3++ != num2);
                        }
                    }
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }

            /// <summary>
            /// Sums leg distances in route order, adding no leg from the last city back to the
            /// first. A missing leg clears the flag, but the remaining legs are still summed. With
            /// the matrix above, [0,1,0] gives (true, 8), and a route of zero or one city gives
            /// (true, 0).
            /// </summary>
            public Tuple<bool, double> ValidateRoute(int[] route)
            {
                bool item = true;
                double item2 = 0.0;
                int num = 0;
                int num2 = route.Length - 2;
                if (num2 >= num)
                {
                    do
                    {
                        Tuple<bool, double> tuple2 = PathExist(route[num], route[num + 1]);
                        bool item3 = tuple2.Item1;
                        double item4 = tuple2.Item2;
                        if (item3)
                        {
                            item2 += item4;
                        }
                        else
                        {
                            item = false;
                        }
                    }
                    while (num++ != num2);
                }
                return Tuple.Create(item, item2);
            }

            public Tuple<bool, double> PathExist(int cityfrom, int cityto)
            {
                // Scans Paths for an edge from Cities[cityfrom] to Cities[cityto], then scans
                // again with Find to read its distance. BuildFrom2DArray adds at most one edge per
                // ordered pair, so the first match is that edge.
                if (ListModule.Exists(FSharpFunc<Path, bool>.FromConverter(delegate (Path x)
                {
                    if (x.From != Cities[cityfrom])
                    {
                        return false;
                    }
                    return (x.To == Cities[cityto]);
                }), Paths))
                {
                    return Tuple.Create(true, ListModule.Find(FSharpFunc<Path, bool>.FromConverter(delegate (Path x)
                    {
                        if (x.From != Cities[cityfrom])
                        {
                            return false;
                        }
                        return (x.To == Cities[cityto]);
                    }), Paths).Distance);
                }
                // ValidateRoute does not add this 0.0 when the flag is false.
                return Tuple.Create(false, 0.0);
            }


            
        }

      
    }
}
