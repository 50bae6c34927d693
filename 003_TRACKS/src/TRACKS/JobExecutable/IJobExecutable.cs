/*
 * Contract for a job kind that hands out executions over an interval with a configuration map. It
 * also declares the delegates for the execution's lifecycle, progress-report and graph-save
 * events.
 */
using System.Collections.Generic;

using VDS.RDF;
using VDS.RDF.Query;


namespace TRACKS.JobExecutable
{
  public delegate void OnStartHandler(IJobExecution jobExecution);
  public delegate void OnRestartHandler(IJobExecution jobExecution);
  public delegate void OnStopHandler(IJobExecution jobExecution);

  public delegate void OnReportToClientHandler(IJobExecution jobExecution, ReportEventArgs report);

    public delegate void OnSaveRdfGraphHandler(IJobExecution jobExecution, IGraph rdfGraph);


    public interface IJobExecutable
  {
    string Name { get; }

    string JobExecutableUrl { get; }

    int JobExecutableId { get; }

    string ApiVersion { get; }

    event OnExecuteSparqlQueryHandler OnExecuteSparqlQuery;

    IJobExecution BuildJobExecution(int jobExecutionId, Interval interval, Dictionary<string, List<object>> configuration);
    /// <summary>
    /// In AbstractJobExecutable this stops the execution before detaching its handlers.
    /// </summary>
    void DisposeJobExecution(IJobExecution jobExecution);
  }
}
