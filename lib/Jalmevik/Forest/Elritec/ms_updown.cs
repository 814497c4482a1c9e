/*
 * Holds string settings for one item: its name, a table name, a processing type that defaults to
 * "replace", and two SQL texts.
 */
using System;

namespace Jalmevik.Forest.Elritec
{
    public class ms_updown
    {
        public string Item = String.Empty;
        public string Name = String.Empty;
        public string TBName = String.Empty;
        public string ProcType = "replace";
        public string SourceSQL = String.Empty;
        public string CommitSQL = String.Empty;
    }
}
