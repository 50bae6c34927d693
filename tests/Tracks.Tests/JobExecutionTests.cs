/*
 * Runs job executions of a plug-in style executable against the live Tracks.Web and checks the
 * statuses reported, the hooks called and the triples stored. Reports go through OnReportToClient
 * into a blocking queue. Run drains that queue until a status other than "Step processed" ends the
 * run. The Stop and Restart tests hold a step open until a stop is asked for or an event is set,
 * so the test can act while the run is mid-step. The TRACKS alias names the job-executable
 * assembly, and its JobExecution is written out in full below because the balancer models also
 * have a JobExecution.
 */
extern alias TRACKS;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TRACKS::TRACKS.JobExecutable;
using Tracks.Web.Balancer.Lib.Models;
using VDS.RDF;
using Xunit;

namespace Tracks.Tests
{
    /// <summary>
    /// A job executable as a plug-in writes one: its steps come from the test, and its job
    /// executions post to the running Tracks.Web.
    /// </summary>
    public class TestJobExecutable : AbstractJobExecutable
    {
        /// <summary>
        /// Must be set before BuildJobExecution, because every execution created gets this URL.
        /// </summary>
        public string ServerUrl;
        /// <summary>
        /// Tests swap this delegate to control what each step returns or to make a step wait.
        /// </summary>
        public Func<long, long, IGraph> Step = AuthorGraph;
        public readonly List<string> Calls = new List<string>();

        public override string ApiVersion => "1";
        public override int JobExecutableId => 1;
        public override string JobExecutableUrl => ServerUrl;
        public override string Name => "Test";

        public static IGraph AuthorGraph(long from, long to)
        {
            IGraph graph = new Graph();
            for (long commit = from; commit < to; commit++)
            {
                // The predicate is a literal node holding the prefixed name. The stored graph is
                // expected to carry the expanded GitOnto author URI instead.
                graph.Assert(new Triple(graph.CreateUriNode(new Uri("http://example.org/commit/" + commit)), graph.CreateLiteralNode("git:author"), graph.CreateLiteralNode("author " + commit)));
            }
            return graph;
        }

        protected override IJobExecution CreateJobExecution(int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration)
        {
            return new TestJobExecution(ServerUrl, jobExecutionId, interval, configuration);
        }

        protected override IGraph OnProcessStep(IJobExecution jobExecution, long from, long to) => Step(from, to);
        protected override void OnStart(IJobExecution jobExecution) => Calls.Add("start");
        protected override void OnRestart(IJobExecution jobExecution) => Calls.Add("restart");
        protected override void OnStop(IJobExecution jobExecution) => Calls.Add("stop");
    }

    public class TestJobExecution : TRACKS::TRACKS.JobExecutable.JobExecution
    {
        public TestJobExecution(string serverUrl, int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration)
            : base(jobExecutionId, interval, configuration)
        {
            // serverURL is a base-class field that the base constructor does not take, so it is
            // set here before any Start.
            serverURL = serverUrl;
        }

        /// <summary>
        /// Exposes the protected stopExecution flag, so that a step can wait until Stop has been
        /// asked for.
        /// </summary>
        public bool StopRequested => stopExecution;

        public Action BeforeStopHook;

        /// <summary>
        /// Lets a test run code at the point where the base class calls BeforeStop.
        /// </summary>
        protected override void BeforeStop() => BeforeStopHook?.Invoke();
    }

    [Collection("TracksWeb")]
    public class JobExecutionTests
    {
        private readonly TracksWebFixture web;
        private readonly TestJobExecutable executable;
        /// <summary>
        /// Reports arrive on the run's thread. The blocking queue hands them to the test thread in
        /// their original order.
        /// </summary>
        private readonly BlockingCollection<ReportEventArgs> reports = new BlockingCollection<ReportEventArgs>();

        public JobExecutionTests(TracksWebFixture web)
        {
            this.web = web;
            // xUnit makes a new instance for each test, so Step and Calls start fresh every time.
            executable = new TestJobExecutable { ServerUrl = web.BaseUrl };
        }

        private IJobExecution Build(int jobExecutionId, long from, long to, int step)
        {
            IJobExecution jobExecution = executable.BuildJobExecution(jobExecutionId, new Interval { From = from, To = to, Step = step }, new Dictionary<string, List<object>>());
            jobExecution.OnReportToClient += (execution, report) => reports.Add(report);
            return jobExecution;
        }

        /// <summary>
        /// The statuses reported until the run ends.
        /// </summary>
        private List<string> Run()
        {
            var statuses = new List<string>();
            ReportEventArgs report;
            do
            {
                // TryTake fails the test if no report arrives within 30 seconds, so a stuck run
                // does not hang the suite.
                Assert.True(reports.TryTake(out report, TimeSpan.FromSeconds(30)));
                statuses.Add(report.Status + " " + report.Percentage);
            } while (report.Status == "Step processed");
            return statuses;
        }

        private (Repository, int) StartedJobExecution()
        {
            Repository repository = web.AddRepository(2);
            // The id belongs to a real execution of a repository in a Running project, so
            // Tracks.Web accepts the step graphs.
            return (repository, web.FirstJobExecutionId(repository));
        }

        [Fact]
        public void AJobExecutionReportsEachStepAndFinishedAndItsTriplesAreStored()
        {
            (Repository repository, int jobExecutionId) = StartedJobExecution();
            IJobExecution jobExecution = Build(jobExecutionId, 0, 25, 10);

            jobExecution.Start();

            // Each step reports the share done. With [0, 25) in steps of 10 the shares are 10/25 =
            // 0.4, 20/25 = 0.8 and, for the short last step, 25/25 = 1, followed by "Finished
            // 100".
            Assert.Equal(new[] { "Step processed 0.4", "Step processed 0.8", "Step processed 1", "Finished 100" }, Run());
            IGraph graph = web.Graph(TracksWebFixture.GraphUri(repository));
            Assert.Equal(25, graph.Triples.Count(t => t.Predicate.ToString() == "http://dordelix.teldatix.sk/ontologies/GitOnto#author"));
            // A finished run calls OnStart once and never calls OnStop.
            Assert.Equal(new[] { "start" }, executable.Calls);
        }

        [Fact]
        public void AnEmptyStepGraphIsNotSent()
        {
            executable.Step = (from, to) => new Graph();
            // GraphPosts counts the graphs the server received. An unchanged count shows that
            // empty graphs are skipped while their steps still report.
            int before = web.GraphPosts;

            Build(StartedJobExecution().Item2, 0, 20, 10).Start();

            Assert.Equal(new[] { "Step processed 0.5", "Step processed 1", "Finished 100" }, Run());
            Assert.Equal(before, web.GraphPosts);
        }

        /// <summary>
        /// A job execution over [0, 40) in steps of 10 whose second step, the first time, waits
        /// until a Stop is asked for.
        /// </summary>
        private TestJobExecution BuildWithSecondStepHeldUntilStop(ManualResetEventSlim inSecondStep)
        {
            TestJobExecution jobExecution = null;
            int held = 0;
            executable.Step = (from, to) =>
            {
                // Only the first call with from == 10 blocks. Interlocked.Exchange makes the check
                // and the set a single step, so a restarted run's second step passes straight
                // through.
                if (from == 10 && Interlocked.Exchange(ref held, 1) == 0)
                {
                    inSecondStep.Set();
                    // The lambda reads jobExecution when it runs, and the variable is assigned
                    // below before Start, so it is not null by then.
                    SpinWait.SpinUntil(() => jobExecution.StopRequested, TimeSpan.FromSeconds(30));
                }
                return TestJobExecutable.AuthorGraph(from, to);
            };
            jobExecution = (TestJobExecution)Build(StartedJobExecution().Item2, 0, 40, 10);
            return jobExecution;
        }

        [Fact]
        public void StartWhileRunningThrowsAndStopEndsTheRunAfterTheStepReached()
        {
            var inSecondStep = new ManualResetEventSlim();
            TestJobExecution jobExecution = BuildWithSecondStepHeldUntilStop(inSecondStep);

            jobExecution.Start();
            Assert.True(inSecondStep.Wait(TimeSpan.FromSeconds(30)));
            // A second Start while the run is going throws StartJobExecutionException.
            Assert.Throws<StartJobExecutionException>(() => jobExecution.Start());
            // Stop releases the held step. That step still completes and reports 0.5 before
            // "Stopped 0", and Stop returns only after the run has ended.
            jobExecution.Stop();

            Assert.False(jobExecution.IsRunning);
            Assert.Equal(new[] { "Step processed 0.25", "Step processed 0.5", "Stopped 0" }, Run());
            Assert.Equal(new[] { "start", "stop" }, executable.Calls);
        }

        [Fact]
        public void StopWhileTheLastStepEndsWaitsForTheRunAndCallsOnStop()
        {
            var inStep = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The only step, [0, 10), blocks until released, so Stop comes while the last step is
            // still in progress. It returns an empty graph, so nothing is posted and id 1 need not
            // be real.
            executable.Step = (from, to) => { inStep.Set(); release.Wait(TimeSpan.FromSeconds(30)); return new Graph(); };
            var jobExecution = (TestJobExecution)Build(1, 0, 10, 10);
            // Inside Stop, this releases the step and waits until the run has ended on its own.
            // OnStop must still be called afterwards.
            jobExecution.BeforeStopHook = () => { release.Set(); SpinWait.SpinUntil(() => !jobExecution.IsRunning, TimeSpan.FromSeconds(30)); };

            jobExecution.Start();
            Assert.True(inStep.Wait(TimeSpan.FromSeconds(30)));
            jobExecution.Stop();

            Assert.Equal(new[] { "start", "stop" }, executable.Calls);
        }

        [Fact]
        public void AStepGraphThatTracksWebRefusesEndsTheRunAsStopped()
        {
            // State 4 is Closed, so the server refuses the step graph with 400. Run returns that
            // error report by itself, and the next Run reads the "Stopped 0" that follows it.
            Build(web.FirstJobExecutionId(web.AddRepository(4)), 0, 20, 10).Start();

            Assert.Contains("400", Run().Single());
            Assert.Equal(new[] { "Stopped 0" }, Run());
        }

        [Fact]
        public void RestartStartsAnIdleExecutionAndStopsAndStartsARunningOne()
        {
            var inSecondStep = new ManualResetEventSlim();
            TestJobExecution jobExecution = BuildWithSecondStepHeldUntilStop(inSecondStep);

            // Restart on an idle execution only starts it, which is why Calls begins with "start"
            // and not "restart". The second Restart, made mid-step, stops the run, calls OnRestart
            // and then runs the whole interval again.
            jobExecution.Restart();
            Assert.True(inSecondStep.Wait(TimeSpan.FromSeconds(30)));
            jobExecution.Restart();

            Assert.Equal(new[] { "Step processed 0.25", "Step processed 0.5", "Stopped 0" }, Run());
            Assert.Equal(new[] { "Step processed 0.25", "Step processed 0.5", "Step processed 0.75", "Step processed 1", "Finished 100" }, Run());
            Assert.Equal(new[] { "start", "stop", "restart", "start" }, executable.Calls);
        }

        [Fact]
        public void AnIntervalThatEndsBeforeItStartsIsRefused()
        {
            // A To below From makes BuildJobExecution throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Build(1, 10, 5, 1));
        }

        [Fact]
        public void GetPecentageIsTheCompletedShareAndOneForAnEmptyInterval()
        {
            // These values match (value - From) / (To - From), here (150 - 100) / 200 = 0.25. When
            // From equals To the result is 1 instead of a division by zero.
            Assert.Equal(0.25f, new Interval { From = 100, To = 300 }.GetPecentage(150));
            Assert.Equal(1f, new Interval { From = 7, To = 7 }.GetPecentage(7));
        }
    }
}
