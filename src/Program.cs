// Top-level entry: passes the arguments to TSP.Main.main and returns its exit code.
return TSP.Main.main(args);
