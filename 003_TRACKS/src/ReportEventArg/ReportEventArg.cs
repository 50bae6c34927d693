/*
 * Plain data carriers: one bundles a string, an Interval and a configuration map of names to value
 * lists; the other holds a progress string, percentage, limit date and interval end.
 */
using System;
using System.Collections.Generic;

namespace ReportEventArg {
    public class OrderEventArg
    {
        public string data { get; set; }
        public TRACKS.JobExecutable.Interval interval { get; set; }

        public Dictionary<String, List<Object>> configuration { get; set; }
}

public class ReportEventArg
    {
        public string data { get; set; }
        public float percentage { get; set; }
      
        public DateTime LimitDate { get; set; }
        public long IntervalTo { get; set; }
    }
}
