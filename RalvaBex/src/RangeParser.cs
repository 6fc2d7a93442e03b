/*
 * Expands a page-range string into page numbers, yielded lazily in input order without sorting or
 * removing duplicates. Pieces are split on spaces, semicolons or commas. Any piece the pattern
 * rejects, including an empty one, is skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace RalvaBex
{
    public class RangeParser
    {
        public static IEnumerable<int> Parse( string s, int firstPage, int lastPage)
        {
            string[] splits = s.Split(new char[] { ' ', ';', ',' });
            // Accepted forms are "n"; "a-b" or "a..b" with an optional "#k"; "-b" with an optional
            // step; "a-" with an optional step; and "#k" alone. Because k starts with 1-9, the
            // step is never zero.
            Regex reRange = new Regex(@"^\s*((?<step>#[1-9]\d*)|(?<from>\d+)|(?<from>\d+)(?<sep>(-|\.\.))(?<to>\d+)(?<step>#[1-9]\d*)?|(?<sep>(-|\.\.))(?<to>\d+)(?<step>#[1-9]\d*)?|(?<from>\d+)(?<sep>(-|\.\.))(?<step>#[1-9]\d*)?)\s*$");

            foreach (string split in splits)
            {
                var match = reRange.Match(split);
                if (match.Success)
                {
                    var fromGroup = match.Groups["from"];
                    var toGroup = match.Groups["to"];
                    var sepGroup = match.Groups["sep"];
                    var stepGroup = match.Groups["step"];
                    if (stepGroup.Success || sepGroup.Success)
                    {
                        // Missing ends fall back to the given bounds, so "3-#2" with lastPage 8
                        // yields 3, 5, 7.
                        int from = firstPage, to = lastPage, step = 1;
                        if (fromGroup.Success)
                        {
                            from = int.Parse(fromGroup.Value);
                        }
                        if (toGroup.Success)
                        {
                            to = int.Parse(toGroup.Value);
                        }
                        if (stepGroup.Success)
                        {
                            step = int.Parse(stepGroup.Value.Remove(0, 1));
                        }
                        // When from exceeds to, nothing is yielded.
                        for (int i = from; i <= to; i += step)
                        {
                            yield return i;
                        }
                    }
                    else
                    {
                        // A lone number is yielded even if it lies outside firstPage..lastPage.
                        yield return int.Parse(fromGroup.Value);
                    }
                }
            }
        }
    }
}
