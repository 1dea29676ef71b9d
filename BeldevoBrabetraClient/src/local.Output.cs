using System;
using System.Linq;
using Beldevo.Brabetra.JobSvc;
using Beldevo.Brabetra.JobSvc.TicketSvc;

namespace Beldevo.Brabetra.Client
{
	public partial class LocalRes
	{
		/// <summary>
		/// importjob: adds the files of the body to the node of the job, as addSrcFile does
		/// (jobID and nodeID; the body holds one path a line).
		/// </summary>
		private void ImportRes()
		{
			int jobID = int.Parse(Request.Params.Get("jobID"));
			AccessJob.Access(jobID, LockLevel.P_READ, AddSrcFile);
		}

		/// <summary>
		/// saveoutput / adjustoutput: puts the node's output in the order of the body, one
		/// resource a line ("resID" or "resID|prefix", as save takes the input).
		/// </summary>
		private void SaveOutputRes(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			int[] resIDs = ReadLines().Select(line => Int32.Parse(line.Split('|')[0])).ToArray();
			job.Ticket.SetNodeOutput(nodeID, resIDs);
		}

		/// <summary>sortinput: orders the node's input by time (descent=1: newest first).</summary>
		private void SortInputByTime(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			job.Ticket.SortNodeInputByTime(nodeID, Descent());
		}

		/// <summary>sortoutput: orders the node's output by time (descent=1: newest first).</summary>
		private void SortOutputByTime(JobService job)
		{
			int nodeID = Int32.Parse(Request.Params["nodeID"]);
			job.Ticket.SortNodeOutputByTime(nodeID, Descent());
		}

		/// <summary>deleteCheckLine: deletes resources of the node, as the other kinds of node do.</summary>
		private void DeleteCheckLine(JobService job)
		{
			DeleteRes(job);
		}

		/// <summary>saveHotfolderOutputRes: the hot folder's output in the order of the body.</summary>
		private void SaveHotfolderOutputRes(JobService job)
		{
			SaveOutputRes(job);
		}

		/// <summary>
		/// sortHotfolderResByTime: orders the hot folder's resources by time; they are its input,
		/// as deleteHotfolderRes removes them from it.
		/// </summary>
		private void SortHotfolderResByTime(JobService job)
		{
			SortInputByTime(job);
		}

		private bool Descent()
		{
			int descent;
			Int32.TryParse(Request.Params["descent"], out descent);
			return descent != 0;
		}
	}
}
