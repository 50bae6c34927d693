/*
 * Runs a job over a numeric interval in fixed steps on a background task. Each step is turned into
 * an RDF graph through the OnProcessStep event and posted as JSON to a server. Start, Restart and
 * Stop share executionLock and the executionTask field, whose non-null value means running.
 * Execute calls BeforeStepProcessed, the step handler, SendTriples and AfterStepProcessed for each
 * step. It then clears executionTask and reports Finished, Stopped or Limited through
 * OnReportToClient.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using VDS.RDF;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace TRACKS.JobExecutable
{



  /// <summary>
  /// Percentage holds Interval.GetPecentage, a fraction, for step and stop reports; the Finished
  /// report sends 100.
  /// </summary>
  public class ReportEventArgs : EventArgs
  {
    public String Status { get; set; }
    public float Percentage { get; set; }
        
    /// <summary>
    /// LimitDate is filled only on Limited reports, and IntervalTo on Limited and Stopped reports,
    /// both in AfterStop.
    /// </summary>
    public DateTime LimitDate { get; set; }
    public long IntervalTo { get; set; }
  }

  public delegate IGraph OnProcessStepHandler(IJobExecution jobExecution, long from, long to);
  
  public class JobExecution : IJobExecution
  {
    public event OnProcessStepHandler OnProcessStep;
    public event OnReportToClientHandler OnReportToClient;
    public event OnStartHandler OnStart;
    public event OnRestartHandler OnRestart;
    public event OnStopHandler OnStop;
    public event OnSaveRdfGraphHandler OnSaveRdfGraph;

    private readonly Dictionary<string, List<object>> configuration;

    private readonly Interval interval;
    public Dictionary<string, List<object>> Configuration => configuration;
    public Interval Interval => interval;

    protected readonly object executionLock = new object();
    protected readonly int jobExecutionId;

    protected Task executionTask = null;
    protected bool stopExecution = false;
    /// <summary>
    /// Read by AfterStop: when limited is set, a stopped run reports Limited with limitTime, and
    /// downloadedStep gives its percentage and IntervalTo.
    /// </summary>
    protected bool limited = false;

    protected int downloadedStep = 0;
    protected DateTime limitTime;

    public int JobExecutionId => jobExecutionId;
    /// <summary>
    /// True from Start until the loop in Execute clears executionTask.
    /// </summary>
    public bool IsRunning{  get
      {
        return executionTask != null;
      }
    }

        protected String serverURL = "http://tracks-server.example:8008";

    public JobExecution(int jobExecutionId,Interval interval, Dictionary<string, List<Object>> configuration)
    {
      // Only From > To is rejected; with From == To, Execute still runs one step from From to From
      // and then ends.
      if (interval.From > interval.To)
        throw new ArgumentException("Specified interval has inapropiate limits", "interval");

      this.jobExecutionId = jobExecutionId;
      this.interval = interval;
      this.configuration = configuration;
    }

    protected void ReportToClient(ReportEventArgs report)
    {
      if (OnReportToClient != null)
        OnReportToClient(this, report);
    }

    public void Start()
    {
      lock (executionLock)
      {
        // Checked under the lock so two concurrent Start calls cannot both launch a task.
        if (IsRunning)
          throw StartJobExecutionException.AlreadyRunningException(this);

        BeforeStart();
        // Runs before the task exists, so if the handler throws, the execution stays not running.
        OnStart(this);

        // Reset because the loop is do-while: a leftover true from a Stop or failed step would end
        // the new run after its first step.
        stopExecution = false;
   
        // Task.Run with an async lambda returns a task that completes only when Execute has
        // finished, including AfterStop; Stop waits on it.
        executionTask = Task.Run(() => Execute());
         
        AfterStart();
      }
    }

    protected virtual void BeforeStart() { }

    protected virtual void AfterStart() { }

    public void Restart()
    {
      // Stop and Start take executionLock again on the same thread; C# lock is reentrant, so this
      // does not deadlock. OnRestart fires only if a run was active, otherwise this is a plain
      // Start.
      lock (executionLock)
      {
        if (IsRunning)
        {
          BeforeRestart();

          Stop();

          OnRestart(this);
        }

        Start();
      }
    }

    protected virtual void BeforeRestart() { }

    public void Stop()
    {
      lock (executionLock)
      {
        // Read once: the loop clears the field without the lock when it ends.
        Task running = executionTask;
        if (running != null)
        {
          BeforeStop();
          // The loop checks this flag only after a step completes, so Stop blocks until the
          // current step ends.
          stopExecution = true;

          // Waiting while holding the lock makes Start and Restart block until the old run has
          // finished and reported.
          running.Wait();
          OnStop(this);
        }
      }
    }

    protected virtual void BeforeStop() { }

    /// <summary>
    /// Runs on the execution task after executionTask is cleared; stopExecution separates a Stop
    /// call or failed step from a run that reached To.
    /// </summary>
    protected virtual void AfterStop()
    {
            Console.WriteLine("AfterStop of stack is launched");

      if (stopExecution)
      {
        if (limited)
            ReportToClient(new ReportEventArgs() { Status = "Limited", Percentage = Interval.GetPecentage(downloadedStep), LimitDate = limitTime, IntervalTo = downloadedStep });
        else
            ReportToClient(new ReportEventArgs() { Status = "Stopped", Percentage = Interval.GetPecentage(downloadedStep), IntervalTo = downloadedStep });
      }
      else
            ReportToClient(new ReportEventArgs() { Status = "Finished", Percentage = 100F });
    }

    private async Task Execute()
    {
      var stepFrom = interval.From;
      do
      {
        // Caps the last step at To: with From 0, To 25 and Step 10, steps are 0-10, 10-20 and
        // 20-25, each end being the next start.
        var stepTo = Math.Min(stepFrom + interval.Step, interval.To);

        // Awaited outside the try, so an exception here does not go to the catch below.
        await BeforeStepProcessed(stepFrom, stepTo);
        try
        {
                    var graph = OnProcessStep(this, stepFrom, stepTo);
                    // SendTriples rethrows HTTP failures, so a failed post lands in the catch and
                    // ends the run.
                    await SendTriples(graph);
                    ReportToClient(new ReportEventArgs() { Status = "Step processed", Percentage = Interval.GetPecentage(stepTo) });
        }
        catch (Exception e)
        {
                    // An exception ends the whole run as stopped; progress is reported at the
                    // start of the failed step.
                    ReportToClient(new ReportEventArgs() { Status = e.Message, Percentage = Interval.GetPecentage(stepFrom) });
                    stopExecution = true;
          break;
        }

        // Reached only when the step's graph was sent; a failed step breaks out before it.
        AfterStepProcessed(stepFrom, stepTo);

        stepFrom = stepTo;
      } while (stepFrom < interval.To && !stopExecution);

      // Cleared before AfterStop, so IsRunning is already false when the final report goes out.
      executionTask = null;
      
      AfterStop();
    }
    
    protected virtual async Task BeforeStepProcessed(long from, long to) { }

    protected virtual void AfterStepProcessed(long from, long to) { }
    
    public virtual IGraph DownloadStep(long stepFrom, long stepTo)
    {
      // The base version returns an empty graph.
      return new Graph();
    }

        public virtual async Task SendTriples(IGraph graph)
        {
            // The query string carries jobExecutionId; an empty graph returns before any request
            // is made.
            var requestUri = serverURL + "/api/triplestore/rdf/PostGraphFromDeamon?jobExecutionsId=" + jobExecutionId;

            if (graph.IsEmpty)
                return;

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    StringWriter stringWriter_graph = new StringWriter();

                    // TypeNameHandling.All writes .NET type names into the JSON and each list as
                    // "$values": the receiver reads "triples" -> "$values" -> s, p and o, a URI
                    // node as "uri" and a literal node as "value".
                    var jsonSerializer = new JsonSerializer()
                    {
                        TypeNameHandling = TypeNameHandling.All
                    };

                    var triples = graph.Triples.Select(t => new { s = SendNode(t.Subject), p = SendNode(t.Predicate), o = SendNode(t.Object) }).ToList();
                    jsonSerializer.Serialize(new JsonTextWriter(stringWriter_graph), new { triples });

                    var stringContent_graph = new StringContent(stringWriter_graph.ToString(), Encoding.UTF8, "application/json");
                    HttpResponseMessage response = await client.PostAsync(requestUri, stringContent_graph);

                    if (response.IsSuccessStatusCode)
                    {
                        Console.WriteLine("DEBUG: Response from Tracks.Web: " + response.StatusCode);
                    }
                    // Throws HttpRequestException on a non-success status; the catch logs it and
                    // rethrows so Execute stops the run.
                    response.EnsureSuccessStatusCode();
                }
            }
            catch (HttpRequestException e)
            {
                Console.WriteLine(e.Message);
                throw;
            }
        }

        /// <summary>
        /// A literal is sent as its text alone, without datatype or language. Any other non-URI
        /// node, such as a blank node, makes the cast throw InvalidCastException, which also ends
        /// the run in Execute.
        /// </summary>
        private static object SendNode(INode node)
        {
            if (node is ILiteralNode literal)
                return new { value = literal.Value };
            return new { uri = ((IUriNode)node).Uri.AbsoluteUri };
        }
  }
}
