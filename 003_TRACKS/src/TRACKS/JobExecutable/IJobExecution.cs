using System.Collections.Generic;
using VDS.RDF;

namespace TRACKS.JobExecutable
{
    /// <summary>
    /// One run of a job over an interval, with lifecycle events the owning executable subscribes
    /// to.
    /// </summary>
    public interface IJobExecution
    {
        Interval Interval { get; }

        int JobExecutionId { get; }

        Dictionary<string, List<object>> Configuration { get; } 

        bool IsRunning { get; }

        event OnReportToClientHandler OnReportToClient;

        event OnStartHandler OnStart;

        //starts the job execution
        void Start();

        event OnRestartHandler OnRestart;

        //restarts the job execution
        void Restart();

        event OnStopHandler OnStop;

        //stops the step job execution
        void Stop();
        
        
        /// <summary>
        /// Called once per step on a background task; the returned graph is sent to the server.
        /// </summary>
        event OnProcessStepHandler OnProcessStep;
    
        //downloads the step from archive (optional)
        IGraph DownloadStep(long stepFrom, long stepTo);

        event OnSaveRdfGraphHandler OnSaveRdfGraph;
    }
}
