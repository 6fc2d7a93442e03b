/*
 * Lists delimiters that are hard to type, each pairing a label for display with the character
 * actually used.
 */
using System.Collections.Generic;

namespace RalvaBex.Configs
{
    public struct SpecialDelimiterInfo
    {
        public SpecialDelimiterIds id { get; set; }
        public string DisplayText { get; set; }
        public string DelimiterText { get; set; }
    }

    public static class SpecialDelimiterConfig
    {
        /// <summary>
        /// Only Tab and Space are defined: DelimiterText holds the real tab and space characters,
        /// and DisplayText holds their names.
        /// </summary>
        internal static readonly List<SpecialDelimiterInfo> SpecialDelimiterList = new List<SpecialDelimiterInfo>
        {
            new SpecialDelimiterInfo { id = SpecialDelimiterIds.sdTab, DisplayText = @"Tab", DelimiterText ="\t"},
            new SpecialDelimiterInfo { id = SpecialDelimiterIds.sdSpace, DisplayText = "Space", DelimiterText = " "},
        };
    }
}
