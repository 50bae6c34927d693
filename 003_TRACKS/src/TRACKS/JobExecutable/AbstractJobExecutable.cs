/*
 * Base for a job kind that wires its own lifecycle hooks into each execution it builds.
 * BuildJobExecution gets an execution from the overridable CreateJobExecution and subscribes the
 * four abstract hooks to its start, step, restart and stop events. DisposeJobExecution stops the
 * execution and then removes those same hooks.
 */
using System.Collections.Generic;
using System.Linq;
using VDS.RDF;
using VDS.RDF.Query;

namespace TRACKS.JobExecutable
{
  public delegate SparqlResultSet OnExecuteSparqlQueryHandler(IJobExecutable jobExecutable, SparqlQuery query);

  public abstract class AbstractJobExecutable : IJobExecutable
  {
    public event OnExecuteSparqlQueryHandler OnExecuteSparqlQuery;
    public abstract string ApiVersion { get; }
    public abstract int JobExecutableId { get; }
    public abstract string JobExecutableUrl { get; }
    public abstract string Name { get; }

    public IJobExecution BuildJobExecution(int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration)
    {
      var jobExecution = CreateJobExecution(jobExecutionId, interval,configuration);

      // These subscriptions must be in place before Start, because JobExecution invokes OnStart,
      // OnProcessStep, OnRestart and OnStop without a null check.
      jobExecution.OnStart += OnStart;
      jobExecution.OnProcessStep += OnProcessStep;
      jobExecution.OnRestart += OnRestart;
      jobExecution.OnStop += OnStop;

      return jobExecution;
    }


    public void DisposeJobExecution(IJobExecution jobExecution)
    {
      // Stop comes first so that, for a running execution, the stop hook still fires before the
      // handlers are detached.
      jobExecution.Stop();

      jobExecution.OnStart -= OnStart;
      jobExecution.OnProcessStep -= OnProcessStep;
      jobExecution.OnRestart -= OnRestart;
      jobExecution.OnStop -= OnStop;
    }

    protected virtual IJobExecution CreateJobExecution(int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration)
    {
      return new JobExecution(jobExecutionId, interval,configuration);
    }

    protected abstract void OnStart(IJobExecution jobExecution);

    /// <summary>
    /// Returns the RDF graph for one step from..to; JobExecution posts it to the server unless it
    /// is empty.
    /// </summary>
    protected abstract IGraph OnProcessStep(IJobExecution jobExecution, long from, long to);

    protected abstract void OnRestart(IJobExecution jobExecution);

    protected abstract void OnStop(IJobExecution jobExecution);
  }
}
