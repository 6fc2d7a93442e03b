/*
 * Maps a formula text to its DataTransformType through a fixed list of four text/type pairs. This
 * turns a transform given as text into the enum value that AnalogTransformService switches on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyvaLix.DataTransform
{
	public static class DataTransformConfig
	{
		public static DataTransformType GetTransformType(string transformString)
		{
            // The match is exact and case-sensitive, and unknown or null text gives _none. E.g. "A
            // + B*y" gives _translin, but "a + b*y" gives _none.
            if (transformStringConfigs.Where(x => x.transformString == transformString).Count() == 0)
            {
                return DataTransformType._none;
            }
            else
            {
                // Filters the list a second time; if two entries had the same text, the earliest
                // would win.
                return transformStringConfigs.Where(x => x.transformString == transformString).First().transformType;
            }
		}
		/// <summary>
		/// Each text is the key GetTransformType compares against, so changing the spacing here
		/// changes which inputs are recognized.
		/// </summary>
		private static readonly List<TransformStringConfig> transformStringConfigs = new List<TransformStringConfig>
			                                                                         {
				                                                                         new TransformStringConfig
					                                                                         {transformType = DataTransformType._translin, transformString = "A + B*y"},
				                                                                         new TransformStringConfig
					                                                                         {transformType = DataTransformType._transexp, transformString = "exp(A + B*y)"},
				                                                                         new TransformStringConfig
					                                                                         {transformType = DataTransformType._trans10exp, transformString = "10^(A + B*y)"},
				                                                                         new TransformStringConfig
					                                                                         {transformType = DataTransformType._translinX, transformString = "A + B*y + C*x"},
			                                                                         };
		private class TransformStringConfig
		{
			public DataTransformType transformType;
			public string transformString;
		}
	}
}
