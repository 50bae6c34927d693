/*
 * Defines the stepped numeric range a job runs over and the exceptions tied to one job execution.
 * AlreadyRunningException is the case JobExecution.Start throws when a run is already active.
 */
using System;

namespace TRACKS.JobExecutable
{
  public class Interval
  {
    public Type DataType { get; set; }

    public long From { get; set; }

    public int Step { get; set; }

    public long To { get; set; }

    /// <summary>
    /// Returns progress as a fraction, not a percentage: with From 0 and To 200, completedTo 50
    /// gives 0.25. An empty range gives 1 instead of dividing by zero.
    /// </summary>
    public float GetPecentage(long completedTo)
    {
      if (To == From)
        return 1;
      else
        return (float)(completedTo - From) / (To - From);
    }
  }

  public abstract class JobExecutionException : Exception
  {
    private readonly IJobExecution jobExecution;

    public IJobExecution JobExecution
    {
      get { return jobExecution; }
    }

    public JobExecutionException(IJobExecution jobExecution, string message, Exception innerException = null) : base(message, innerException)
    {
      this.jobExecution = jobExecution;
    }
  }

  public class StartJobExecutionException : JobExecutionException
  {
    public StartJobExecutionException(IJobExecution jobExecution, Exception innerException = null) : this(jobExecution, "Start job execution failed.", innerException) { }

    public StartJobExecutionException(IJobExecution jobExecution, string message, Exception innerException = null) : base(jobExecution, message, innerException) { }

    /// <summary>
    /// Builds the exception with its fixed message and no inner exception.
    /// </summary>
    public static StartJobExecutionException AlreadyRunningException(IJobExecution jobExecution)
    {
      return new StartJobExecutionException(jobExecution, "The job execution is running already");
    }
  }
}
