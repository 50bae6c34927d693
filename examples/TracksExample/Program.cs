using System;
using System.Collections.Generic;
using System.Threading;
using TRACKS.JobExecutable;
using VDS.RDF;

namespace TracksExample
{
    /// <summary>
    /// A job executable: each step gives one triple per number in [from, to), an author of a
    /// commit, with the predicate as a literal node holding a prefixed name.
    /// </summary>
    public class ExampleJobExecutable : AbstractJobExecutable
    {
        private readonly string serverUrl;

        public ExampleJobExecutable(string serverUrl)
        {
            this.serverUrl = serverUrl;
        }

        public override string ApiVersion => "1";
        public override int JobExecutableId => 1;
        public override string JobExecutableUrl => serverUrl;
        public override string Name => "Example";

        protected override IJobExecution CreateJobExecution(int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration)
        {
            return new ExampleJobExecution(serverUrl, jobExecutionId, interval, configuration);
        }

        protected override IGraph OnProcessStep(IJobExecution jobExecution, long from, long to)
        {
            IGraph graph = new Graph();
            for (long commit = from; commit < to; commit++)
            {
                graph.Assert(new Triple(graph.CreateUriNode(new Uri("http://example.org/commit/" + commit)), graph.CreateLiteralNode("git:author"), graph.CreateLiteralNode("author " + commit)));
            }
            return graph;
        }

        protected override void OnStart(IJobExecution jobExecution) { }

        protected override void OnRestart(IJobExecution jobExecution) { }

        protected override void OnStop(IJobExecution jobExecution) { }
    }

    /// <summary>
    /// Posts its step graphs to the Tracks.Web the example is given.
    /// </summary>
    public class ExampleJobExecution : JobExecution
    {
        public ExampleJobExecution(string serverUrl, int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration)
            : base(jobExecutionId, interval, configuration)
        {
            serverURL = serverUrl;
        }
    }

    public class Program
    {
        /// <summary>
        /// Arguments: Tracks.Web URL, a job execution id that FindJob handed out, from, to, step.
        /// </summary>
        public static void Main(string[] args)
        {
            var interval = new Interval { From = long.Parse(args[2]), To = long.Parse(args[3]), Step = int.Parse(args[4]) };
            IJobExecution jobExecution = new ExampleJobExecutable(args[0]).BuildJobExecution(int.Parse(args[1]), interval, new Dictionary<string, List<object>>());

            var ended = new ManualResetEventSlim();
            jobExecution.OnReportToClient += (execution, report) =>
            {
                Console.WriteLine(report.Status + " " + report.Percentage);
                if (report.Status != "Step processed")
                    ended.Set();
            };
            jobExecution.Start();
            ended.Wait();
        }
    }
}
