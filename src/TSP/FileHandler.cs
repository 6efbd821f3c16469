/*
 * Reads a space-separated number matrix from a text file into a jagged double array, one row per
 * line. ExtractTSP appends ".txt" to the name, parses lines lazily through LineParser, and reports
 * the result as a (status, message, matrix) tuple instead of throwing on parse errors.
 */
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Core;
using System;
using System.Collections.Generic;
using System.IO;

namespace TSP
{
    
    public static class FileHandler
    {
        public static double[] ToDoubleArray(string[] text)
        {
            string[] array = text;
            // double.Parse uses the current culture, so the decimal separator depends on the
            // machine, and a non-numeric token throws FormatException.
            Func<string, double> func = (string arg00) => double.Parse(arg00);
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }
            double[] array2 = new double[array.Length];
            for (int i = 0; i < array2.Length; i++)
            {
                array2[i] = func(array[i]);
            }
            return array2;
        }

        public static string[] ToStringArray(string text)
        {
            return SeqModule.ToArray(WordSplitter(text));
        }

        /// <summary>
        /// Splits only on the space character and drops empty tokens from repeated spaces; tabs
        /// stay inside tokens, and an empty line gives an empty row.
        /// </summary>
        private static IEnumerable<string> WordSplitter(string text)
        {
            foreach (string word in text.Split(' '))
            {
                if (string.Equals(word, ""))
                {
                    continue;
                }
                yield return word;
            }
        }

        public static Tuple<string, string, double[][]> ExtractTSP(string filename)
        {
            if (!File.Exists(filename + ".txt"))
            {
                return new Tuple<string, string, double[][]>("Failed", "file not exists", new double[0][]);
            }
            
            string s = filename + ".txt";
            string path = s;
            // ReadAllLines runs outside the try, so an I/O error while reading is not turned into
            // a Failed tuple.
            string[] a = File.ReadAllLines(path);
            Tuple<string, string, double[][]> result;
            try
            {
                // LineParser is lazy, so parse errors are raised here inside ToArray and become
                // the Failed result.
                double[][] extracted = SeqModule.ToArray(LineParser(a));
                 result = new Tuple<string, string, double[][]>("Success", $"{ filename }.txt extracted\n", extracted);
            }
            catch (System.Exception)
            {
                result = new Tuple<string, string, double[][]>("Failed", $"{ filename }.txt cannot be extracted from", new double[0][]);
            }

            return result;
        }

        private static IEnumerable<double[]> LineParser(string[] lines)
        {
            foreach (string line in lines)
            {
                yield return ToDoubleArray(ToStringArray(line));
            }
        }
    }
}
