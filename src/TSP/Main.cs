/*
 * Runs an interactive console for a genetic route search over a city network: Core reads a line,
 * splits it into arguments and dispatches on the first word. extract loads a distance matrix into
 * citynet, popgen fills genepool and sets best, and nextgen evolves genepool while keeping best.
 * best, testcxover and testmutate only print results. The three static fields are the only state
 * kept between commands, so each command works on the network and pool left by earlier ones. All
 * output goes through F# printf formats built by the private helpers at the end.
 */
using System;
using System.Linq;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using App.Routing;

using static TSP.CityNetwork;
using static TSP.RouterGeneticAlgorithm;
using static TSP.FileHandler;

using FSArray =    Microsoft.FSharp.Collections.FSharpList<TSP.CityNetwork.City>;

namespace TSP {
    public static class Main {
        /// <summary>
        /// The current population, replaced by popgen and nextgen and read by testcxover and
        /// testmutate.
        /// </summary>
        public static GenoRoute[] genepool = RouteRegistry.Routes;
        /// <summary>
        /// The route shown as Best; popgen overwrites it, while nextgen replaces it only when the
        /// new pool's first route is shorter.
        /// </summary>
        public static GenoRoute best = RouteRegistry.EmptyRoute;
        /// <summary>
        /// The network that extract rebuilds in place and that every route command reads.
        /// </summary>
        public static CityNet citynet = RouteRegistry.Network;

        /// <summary>
        /// Prints each city name, then the count; %A formats the int Length.
        /// </summary>
        public static void showCities(FSArray cities) {
            foreach(City city in cities)
                PrintFormatLine<FSharpFunc<string, Unit>>(" [ name = \"%s\" ]").Invoke(city.Name);
            PrintFormatLine<FSharpFunc<int, Unit>>(" %A total cities\n").Invoke(cities.Length);
        }
        /// <summary>
        /// Each Invoke supplies one curried printf argument in format order: the From name, the To
        /// name, then the distance for %A.
        /// </summary>
        public static void showPaths(FSharpList<Path> paths) {
            foreach(var path in paths)
                PrintFormatLine<FSharpFunc<string, FSharpFunc<string, FSharpFunc<double, Unit>>>>(" [ \"%s\" >> \"%s\" = %A ]")
                .Invoke(path.From.Name).Invoke(path.To.Name).Invoke(path.Distance);
            PrintFormatLine<FSharpFunc<int, Unit>>(" %A total paths\n").Invoke(paths.Length);
        }

        /// <summary>
        /// Loops until exit or end of input. Commands ending in continue stay in this loop, but
        /// popgen, nextgen, testcxover and testmutate call Core again and return its result, so an
        /// exit in a nested call returns 0 back through every level.
        /// </summary>
        public static int Core(string input) {
            while(true) {
                Console.Write("> ");
                // Repeated spaces produce empty tokens, which are dropped so "popgen  1 2 3" still
                // yields four arguments. ReadLine returns null at end of input, which ends the
                // program as "exit" does.
                var argv = (Console.ReadLine() ?? "exit").Split(' ').Where(s => s != "").ToArray();
                // A blank line or one of only spaces leaves no tokens and just prompts again.
                if(argv.Length == 0) {
                    input = "";
                    continue;
                }
                switch(argv[0]) {
                    case "exit":
                        return 0;

                    case "extract":
                        PrintFormatLine("");
                        // Any argument count other than two, such as a bare "extract", falls to
                        // default and asks for the filename.
                        switch(argv.Length) {
                            default :
                                PrintFormat(" Filename: ");
                                var prompted = ExtractTSP(Console.ReadLine());
                                // ExtractTSP returns a triple whose third item is the matrix;
                                // BuildFrom2DArray reports success as a bool, and only then are
                                // the rebuilt cities and paths listed.
                                var promptedMatrix = prompted.Item3;
                                if(citynet.BuildFrom2DArray(promptedMatrix)) {
                                    showCities(citynet.Cities);
                                    showPaths(citynet.Paths);
                                    PrintFormatLine(" build successful\n");
                                }
                                else PrintFormatLine("\n build unsuccessful..\n");
                            // Inside the inner switch this continue still targets the while loop,
                            // returning to the prompt.
                            continue;

                            case 2 :
                                var extracted = ExtractTSP(argv[1]);
                                var verb      = extracted.Item2;
                                var matrix    = extracted.Item3;
                                var file      = extracted.Item1;
                                // Echoes the first two items of the ExtractTSP triple before
                                // building from the third.
                                PrintFormatLine<FSharpFunc<string, FSharpFunc<string, Unit>>>(" %s, %s").Invoke(file).Invoke(verb);
                                if(citynet.BuildFrom2DArray(matrix)) {
                                    showCities(citynet.Cities);
                                    showPaths(citynet.Paths);
                                    PrintFormatLine(" build successful\n");
                                }
                                else PrintFormatLine("\n build unsuccessful..\n");
                            continue;
                        }

                    case "popgen":
                        try {
                            // "-v" is found anywhere in argv, but if it is one of the first three
                            // arguments ParseInt32 fails and usage is printed; "popgen 0 5 20 -v"
                            // parses three ints and is verbose.
                            bool verbose = argv.Contains("-v");
                            // Fewer than three numbers makes argv[1..3] throw, which the catch
                            // turns into the usage line.
                            var populated = populateGenpool(
                                citynet,
                                LanguagePrimitives.ParseInt32(argv[1]),
                                LanguagePrimitives.ParseInt32(argv[2]),
                                LanguagePrimitives.ParseInt32(argv[3]),
                                verbose
                            );
                            var verbout = populated.Item2;
                            var pool = populated.Item1;
                            if(verbose){
                                PrintFormatLine<FSharpFunc<string, Unit>>("%s").Invoke(verbout);
                            }

                            FSharpFunc<string, Unit> poolPrinter = PrintFormatLine<FSharpFunc<string, Unit>>("%s");
                            // The pool is stored in the order sortbyDistance returns, and best is
                            // reset to its first entry unconditionally, discarding any best from
                            // earlier nextgen runs.
                            genepool = sortbyDistance.Invoke(pool);
                            best     = genepool[0];
                            // The stored pool is passed through sortbyDistance again only for
                            // display.
                            poolPrinter.Invoke(verbosePool(sortbyDistance.Invoke(genepool)));
                            var bestPrinter = PrintFormatLine<FSharpFunc<string, Unit>>(" Best: %s \n");
                            var bestText = verboseRoute(best);
                            bestPrinter.Invoke(bestText);
                            return Core(input);
                        }

                        catch(Exception) {
                            PrintFormatLine(" popgen [from:int] [to:int] [population:int] [verb:\"-v\"]");
                            return Core(input);
                        }

                    case "nextgen":
                        try {
                            // The population argument is passed to nextGenpool as typed. Any
                            // non-integer, non-double or missing argument lands in the catch and
                            // prints usage.
                            var next = nextGenpool(citynet, genepool, int.Parse(argv[1]), double.Parse(argv[2]));
                            var pool = next.Item1;
                            genepool = sortbyDistance.Invoke(pool);
                            // best starts as the head of the popgen pool and is replaced only by a
                            // strictly shorter route, so it holds the shortest route seen across
                            // generations even if a later pool is worse. If popgen has not run,
                            // the pool is empty and genepool[0] throws, which prints the nextgen
                            // usage.
                            if((best.Distance) > genepool[0].Distance) {
                                best = genepool[0];
                            }

                            // The pool printing mirrors popgen, but best may be an older route
                            // than the pool's head.
                            var poolPrinter = PrintFormatLine<FSharpFunc<string, Unit>>("%s");
                            poolPrinter.Invoke(verbosePool(sortbyDistance.Invoke(genepool)));
                            var bestPrinter = PrintFormatLine<FSharpFunc<string, Unit>>(" Best: %s \n");
                            var bestText = verboseRoute(best);
                            bestPrinter.Invoke(bestText);
                            return Core(input);
                        }

                        catch(Exception) {
                            PrintFormatLine(" nextgen [population:int] [mutateprobability:double]");
                            return Core(input);
                        }

                    // If popgen has not run, best is RouteRegistry's empty route, printed as
                    // "| 0.0".
                    case "best":
                        // Prints best without touching the pool, so it can be used at any time.
                        var currentBestPrinter = PrintFormatLine<FSharpFunc<string, Unit>>(" Best: %s \n");
                        var currentBestText = verboseRoute(best);
                        currentBestPrinter.Invoke(currentBestText);
                    continue;

                    case "testcxover":
                        try {
                            // Both indexes pick routes from genepool; an index outside the pool or
                            // a non-integer throws and prints usage.
                            var crossover = cxoverRoutes(genepool[int.Parse(argv[1])], genepool[int.Parse(argv[2])]);
                            var crossoverText = crossover.Item2;
                            var joined = crossover.Item1;
                            // ValidateRoute returns whether the joined city order is a valid
                            // route, and its distance.
                            var validation = citynet.ValidateRoute(joined);
                            var valid = validation.Item1;
                            var distance = validation.Item2;
                            // A temporary GenoRoute built from the child and its distance, so
                            // verboseRoute can format it; it is never added to genepool.
                            var dummy = new GenoRoute(new Tuple<int[], double>(joined, distance));

                            // The curried printer takes the crossover text, the route text and
                            // "valid" or "invalid" in that order, printing only after the third.
                            var printer = PrintFormatLine<FSharpFunc<string, FSharpFunc<string, FSharpFunc<string, Unit>>>>("%s %s %s");

                            FSharpFunc<string, FSharpFunc<string, Unit>> withCrossover = printer.Invoke(crossoverText);
                            string routeText = verboseRoute(dummy);

                            FSharpFunc<string, Unit> withRoute = withCrossover.Invoke(routeText);
                            string validity = valid ? "valid" : "invalid";
                            withRoute.Invoke(validity);
                            return Core(input);
                        }

                        catch(Exception) {
                            PrintFormatLine(" testcxover [genoroute1:int] [genoroute2:int]");
                            return Core(input);
                        }

                    case "testmutate":
                        try {
                            // Prints the pool, then a mutated copy from mutateGenepool; the result
                            // is not stored, so genepool stays as it was.
                            PrintFormatLine<FSharpFunc<string, Unit>>(" before mutatation\n%s\n")
                            .Invoke(verbosePool(genepool));
                            PrintFormatLine<FSharpFunc<string, Unit>>(" after mutation\n%s\n")
                            .Invoke(verbosePool(mutateGenepool(citynet, genepool, double.Parse(argv[1]))));
                            return Core(input);
                        }

                        catch(Exception){
                            // A missing or non-double probability reaches here.
                            PrintFormatLine("testmutate [probability:double]");
                            return Core(input);
                        }

                    default:
                        // Any unknown command prints this help and prompts again.
                        PrintFormatLine(" extract [filename:string]");
                        PrintFormatLine(" popgen [from:int] [to:int] [population:int] [verb:\"-v\"]");
                        PrintFormatLine(" nextgen [population:int] [mutateprobability:double]");
                        PrintFormatLine(" testcxover [genoroute1:int] [genoroute2:int]");
                        PrintFormatLine(" testmutate [probability:double]");
                        PrintFormatLine(" exit");
                    continue;
                }
            }
        }

        [EntryPoint]
        public static int main(string[] argv) {
            // Only the banner is magenta; the color is set back to white before the loop starts.
            Console.ForegroundColor = ConsoleColor.Magenta;
            PrintFormatLine("\n Console TSP\n");
            Console.ForegroundColor = ConsoleColor.White;
            // The value Core returns, 0 on exit, is the program's return value.
            return Core("");
        }

        /// <summary>
        /// TPrinter must match the format's specifiers in order, for example "%s %s %s" needs
        /// string to string to string to Unit; the returned function writes the line once its last
        /// argument is supplied.
        /// </summary>
        private static TPrinter PrintFormatLine<TPrinter>(string format) {
            return ExtraTopLevelOperators.PrintFormatLine(
                new PrintfFormat<TPrinter, System.IO.TextWriter, Unit, Unit>(format)
            );
        }

        /// <summary>
        /// For formats with no specifiers: prints the text at once, followed by a newline.
        /// </summary>
        private static void PrintFormatLine(string format) {
            ExtraTopLevelOperators.PrintFormatLine(
                new PrintfFormat<Unit, System.IO.TextWriter, Unit, Unit>(format)
            );
        }

        /// <summary>
        /// Prints without a newline, so the filename typed after the prompt stays on the same line.
        /// </summary>
        private static void PrintFormat(string format) {
            ExtraTopLevelOperators.PrintFormat(
                new PrintfFormat<Unit, System.IO.TextWriter, Unit, Unit>(format)
            );
        }
    }
}
