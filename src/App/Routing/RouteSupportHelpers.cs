/*
 * Holds static state shared by the routing code: one Random instance, a route-array function built
 * from RouterGeneticAlgorithm types, and a mutable counter.
 */
using Microsoft.FSharp.Core;
using System;
using TSP;

namespace App.Routing
{
    internal static class RouteSupportHelpers
    {
        internal static readonly Random Generator = new Random();

        internal static readonly FSharpFunc<RouterGeneticAlgorithm.GenoRoute[], RouterGeneticAlgorithm.GenoRoute[]> RouteOperator =
            new RouterGeneticAlgorithm.SortByProjection(new RouterGeneticAlgorithm.GetDistance());

        internal static int Counter;
    }
}
