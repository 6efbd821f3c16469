/*
 * Holds shared routing state in static fields: a route array, a reusable empty route, one city
 * network and a counter, each hidden from debugger views.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Microsoft.FSharp.Core;
using TSP;
using static TSP.RouterGeneticAlgorithm;

namespace App.Routing
{
	internal static class RouteRegistry
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static GenoRoute[] Routes = new GenoRoute[0];

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static GenoRoute EmptyRoute = new GenoRoute(new Tuple<int[], double>(new int[0], 0.0));

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static readonly TSP.CityNetwork.CityNet Network = new TSP.CityNetwork.CityNet();

		/// <summary>
		/// Starts at zero by default.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		internal static int Counter;
	}
}
