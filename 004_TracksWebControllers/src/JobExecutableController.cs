using Microsoft.AspNetCore.Mvc;
using Tracks.Web.Balancer.Lib.Models;
using System.Collections.Generic;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using Microsoft.AspNetCore.Http;
using System.IO;
using System.Text;

namespace Tracks.Web.Controllers
{
    [AutoValidateAntiforgeryToken]
    public class JobExecutableController : Controller
    {
        //Contains the database context for balancer entities
        private BalancerDbContext balancerDbContext;

        public JobExecutableController(BalancerDbContext balancerDbContext)
        {
            this.balancerDbContext = balancerDbContext;
        }
        /// <summary>
        /// Makes a list of all the jobExecuatablers
        /// </summary>
        /// <returns>return view</returns>
        public IActionResult ManageJobExecutables()
        {

            List<JobExecutable> result = balancerDbContext.JobExecutable.ToList();
            /*
            Attempt to retrieve the Message parameter string. If that parameter is empty, skip over this code to return View(result), where result is the whole list of resultparameters. If Message is not empty, it will be copied onto the ViewData so it will display.
            */
            byte[] tempMessage;
            if (HttpContext.Session.TryGetValue("Message", out tempMessage))
            {
                ViewData["Message"] = Encoding.ASCII.GetString(tempMessage);
                // Removing the entry means the message is shown on one page load only.
                HttpContext.Session.Remove("Message");
            }
            return View(result);
        }
        /// <summary>
        /// deletes a jobExecutable from the database and from the system
        /// </summary>
        /// <param name="jobExecutableId"></param>
        /// <returns></returns>
        [HttpPost]
        public ActionResult FormRemoveJobExecutable(int jobExecutableId)
        {
            //string used to find the path to the jobExecutable that is going to be deleted
            string jobExecutablePath = null;
            //making a list of the jobExecutables and searching after the one we want to delete
            List<JobExecutable> jobExecutable = balancerDbContext.JobExecutable.AsNoTracking().Where(g => g.JobExecutableId == jobExecutableId).ToList();
            //if all goes well with the search, the path is constucted by appending the jobExecutableVersion onto the preexisting path and adding a .zip extension
            if (jobExecutable != null && jobExecutable.Count > 0)
            {
                jobExecutablePath = jobExecutable.First().JobExecutablePath + "/" + jobExecutable.First().JobExecutableVersion + ".zip";
                // Version "1.2" under path "jobs/a" gives "jobs/a/1.2.zip", so the file name must
                // match the version stored on the row.
                JobExecutable executable = new JobExecutable();
                executable.JobExecutableId = jobExecutableId;
                balancerDbContext.Remove(executable);
                try
                {
                    balancerDbContext.SaveChanges();
                    // The file is deleted only after the row deletion has been committed. A failed
                    // save leaves both the row and the file in place.
                    System.IO.File.Delete(jobExecutablePath);
                    HttpContext.Session.Set("Message", Encoding.ASCII.GetBytes("JobExecutable was deleted"));
                }
                catch (DbUpdateException)
                {
                    HttpContext.Session.Set("Message", Encoding.ASCII.GetBytes("Deleting failed"));
                }
            }
            else
            {
                HttpContext.Session.Set("Message", Encoding.ASCII.GetBytes("Deleting failed"));
            }
            // The result reaches the list page through the session, since the redirect loses
            // ViewData.
            return this.RedirectToAction("ManageJobExecutables", "JobExecutable");
        }
    }


}
