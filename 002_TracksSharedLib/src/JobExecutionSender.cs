/*
 * Carries one job execution's id, interval bounds and step, executable version, repository type
 * and project name, together with a string-keyed dictionary of object lists. Every value is a
 * public field that the single constructor fills.
 */
using System;
using System.Collections.Generic;

namespace Tracks.Shared.Lib
{
	public class JobExecutionSender
	{
		public int executionId;
		public long intervalFrom;
		public long intervalTo;
		public string jobExecutableVersion;
		public string repositoryTypeName;
		public string projectName;
		public int intervalStep;
		public Dictionary<string, List<Object>> dictionary = new Dictionary<string, List<object>>();
		public JobExecutionSender(Dictionary<string, List<object>> dictionary, int executionId, long intervalFrom, long intervalTo, string jobExecutableVersion, string repositoryTypeName, string projectName, int intervalStep)
		{
			// Stores the caller's dictionary reference in place of the initializer's empty one, so
			// a null argument leaves the field null.
			this.dictionary = dictionary;
			this.executionId = executionId;
			this.intervalTo = intervalTo;
			this.intervalFrom = intervalFrom;
			this.jobExecutableVersion = jobExecutableVersion;
			this.repositoryTypeName = repositoryTypeName;
			this.projectName = projectName;
			this.intervalStep = intervalStep;
		}	
	}
}
