using System;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Trinet.Core.IO;
using Trinet.Core.IO.Ntfs;
using System.Net.Http;
using System.Net.Mime;
using System.Threading;

namespace TracksDeamon.SendService
{
    /// <summary>
    /// Class for geting the actual dll file from server balancer and create direcotry with this .dll file
    /// </summary>
    public class GetActualDll: IGetActualDll
    {
        /// <summary>
        /// for geting the actualDllFile
        /// </summary>
        public string actualDllFile { get; set; }

        /// <summary>
        /// Globals variable that sets to true when find the actual dll in catalog JobExecutables
        /// </summary>
        public bool done;

        /// <summary>
        /// String with name of package uri for searching in the balancer 
        /// </summary>
        string packageUri = "/api/balancer/client/download";

        /// <summary>
        /// Name of the NTFS alternate data stream that Windows attaches to downloaded files;
        /// Unblock deletes it from each extracted file.
        /// </summary>
        private const string ZoneIdentifierStreamName = "Zone.Identifier";

        /// <summary>
        /// global variable that keeps the version of the dll
        /// </summary>
        public static string version;

        /// <summary>
        /// Base address of the balancer; both request paths begin with "/", so it should carry no
        /// trailing slash.
        /// </summary>
        public string balancerUrl;

        /// <summary>
        /// Constructor of the class GetActuDl, invokes function for geting actual dll file from Ballancer
        /// </summary>
        /// <param name="nameOfrepositar">arg1 that keeps he name of the input query</param>
        /// <param name="balancerVersionDll">arg2 for geting the version of the actual dll file</param>
        public GetActualDll(string nameOfrepositar ,string balancerVersionDll, string arg_balancerUrl)
        {
            SimpleLog.Info("GetActualDll: Started downloading method dll file from balancer : name of repositar =" + nameOfrepositar, true);
            
            this.balancerUrl = arg_balancerUrl;

            // Prefixes the base URL, giving <balancerUrl>/api/balancer/client/download;
            // DownloadPackageAsync only checks that this is not blank and builds its request URL
            // itself.
            packageUri = this.balancerUrl + packageUri;

            string directoryRepositary;
            directoryRepositary = findRepositaryDirectory();

            string[] dllRepositary;
            //search if the actual method is installed to the client
            if ((dllRepositary = existRepositaryWithName(nameOfrepositar, directoryRepositary, balancerVersionDll)) != null)
            {
                // Only the first .dll path returned is kept as the actual file.
                actualDllFile = dllRepositary[0];
                SimpleLog.Info("GetActualDll: Actual dll is on client, does not need downloading new", true);
                Console.WriteLine("GetActualDll: Actual dll is on client, does not need downloading new");
                done = true;
            }
            else
            {
                // Reached when the repository folder is missing, holds no .dll, or lacks a file
                // matching balancerVersionDll.
                Task<bool> check = GetActualDllFromBalancer(nameOfrepositar, directoryRepositary);
                SimpleLog.Info("GetActualDll: Succesful download dll file from balancer", true);
                Console.WriteLine("GetActualDll: Succesful download dll file from balancer");
                try
                {
                    // Result blocks the constructor until the download ends; any exception inside
                    // it arrives wrapped in an AggregateException, caught below, leaving done
                    // false.
                    done = check.Result;
                } catch (Exception e)
                {
                    Debug.WriteLine("ERROR: GetActualDLL");
                    Debug.WriteLine(e);
                    done = false;
                }

            }

        }

        /// <summary>
        /// Function that changes the ZoneIdentifier from shared to normal, takes a directory for param.
        /// </summary>
        /// <param name="file">directory for changing the ZoneIdentifieres to normal(FileInfo)</param>
        /// <returns>the file(FileInfo)</returns>
        private FileInfo Unblock(FileInfo file)
        {
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }

            if (!file.Exists)
            {
                throw new FileNotFoundException("Unable to find the specified file.", file.FullName);
            }

            // Without the Zone.Identifier stream, Windows no longer treats the file as downloaded
            // from the internet.
            if (file.Exists && file.AlternateDataStreamExists(ZoneIdentifierStreamName))
            {
                file.DeleteAlternateDataStream(ZoneIdentifierStreamName);
            }

            return file;
        }

        /// <summary>
        /// Function that search and returns the directory JobExecutable
        /// </summary>
        /// <returns></returns>
        private string findRepositaryDirectory()
        {
            //searching the direcotry JobExecutables
            DirectoryInfo actuladir = new DirectoryInfo(Directory.GetCurrentDirectory());
            // JobExecutables lives two levels above the working directory; Parent.Parent throws a
            // NullReferenceException when the working directory is fewer than two levels below a
            // root.
            DirectoryInfo parentInfo = actuladir.Parent.Parent;
            string repositaryPath = parentInfo.FullName;
            repositaryPath = Path.Combine(repositaryPath, "JobExecutables\\");

            // The folder is created on first run, so callers always get an existing path.
            if(!Directory.Exists(repositaryPath))
            {
                Directory.CreateDirectory(repositaryPath);
            }
            
            return repositaryPath;
        }

        //function that searches in the directory JobExecutables for a directory with name specific name with nameOfrepositar

        /// <summary>
        /// Function for search in the JobExecutables directory
        /// </summary>
        /// <param name="nameOfrepositary">arg1 with the name of the input query</param>
        /// <param name="repositartDirectory">the string of JobExectables direcotry</param>
        /// <param name="balancerVersionDll">the args for check with files</param>
        /// <returns>return null if it is no directory and list of dll files in targeted direcotry</returns>
        private string[] existRepositaryWithName(string nameOfrepositary, string repositartDirectory, string balancerVersionDll)
        {
            string[] path = null;

            Debug.WriteLine("DEBUG: Search in directory " + repositartDirectory
                + " repositary with name: " + nameOfrepositary);
            // Each repository is a subfolder named after nameOfrepositary.
            repositartDirectory = Path.Combine(repositartDirectory, nameOfrepositary);

            if (!Directory.Exists(repositartDirectory))
            {
                SimpleLog.Warning("Directory = " + repositartDirectory + " does not exists", true);
                return null;
            }
            else
            {
                if ((Directory.GetFiles(repositartDirectory, "*.dll")).Length == 0)
                {
                    SimpleLog.Warning("Repositar " + repositartDirectory + " does not have any .dll file ", true);
                    path = null;
                }
                else
                {
                    path = Directory.GetFiles(repositartDirectory, "*.dll");

                    foreach (string dll in path) Debug.WriteLine(Path.GetFileName(dll));

                    // balancerVersionDll is used as a search pattern, so wildcards apply; if
                    // nothing matches, null forces a fresh download.
                    string[] check = Directory.GetFiles(repositartDirectory, balancerVersionDll);
                    if (check.Length == 0) return null;
                }
                // Non-null only when the folder holds at least one .dll and a file matching
                // balancerVersionDll.
                return path;
            }
        }

        /// <summary>
        /// Function for getting the actual dllFile from balancer server downloading file specific (.zip)
        /// </summary>
        /// <param name="nameOfrepositar">arg1 to give the name witch converted to base of http address for downloading from balancer</param>
        /// <param name="directoryRepositary">string path to chec, save and compress the downloading files</param>
        /// <returns></returns>
        public async Task<bool> GetActualDllFromBalancer(string nameOfrepositar, string directoryRepositary) //download to this directory
        {
            if (string.IsNullOrEmpty(nameOfrepositar))
            {
                return false;
            }

            string filePath = directoryRepositary;
            filePath = Path.Combine(filePath, nameOfrepositar + ".zip");
            // Created up front so that GetFiles on the extract path below cannot fail on a first
            // download.
            System.IO.Directory.CreateDirectory(Path.Combine(directoryRepositary, nameOfrepositar));

            // A default token never signals cancellation.
            var cancellationToken = new CancellationToken();

            var progress = new Progress<int>();

            var packagePath = packageUri;

            // Clears attributes such as read-only so FileMode.Create can truncate the old zip.
            if (File.Exists(filePath))
            {   
                 File.SetAttributes(filePath, FileAttributes.Normal);
            }

            using (FileStream fileStream = new FileStream(filePath,
                  FileMode.Create, FileAccess.Write))
            {
                await DownloadPackageAsync(packagePath,
                  fileStream, progress, cancellationToken, nameOfrepositar);

                  // The zip must be fully written and released before ZipFile opens it for
                  // extraction.
                  await fileStream.FlushAsync();
                  fileStream.Close();  
            }

            string extractPath = Path.Combine(directoryRepositary, nameOfrepositar);
            // Old .dll files are removed so no stale assembly survives next to the new version;
            // the EndsWith filter keeps only names ending exactly in ".dll".
            foreach (var file in Directory.GetFiles(extractPath, "*.dll").Where(item => item.EndsWith(".dll")))
            {
                File.Delete(file);
            }
            try
            {   
                // Existing files are overwritten; on failure the exception is logged and rethrown,
                // so the task faults and the constructor sets done to false.
                System.IO.Compression.ZipFile.ExtractToDirectory(filePath, extractPath, true);
            }
            catch (Exception e)
            {
                SimpleLog.Log(e, true, 0);
                Debug.WriteLine("DEBUG: Decompresion error"+e);
                throw;
            }
           
            // Example of content disposition 'attachment; filename="dummy.zip"'
            // extracting filename for creating empty file

                foreach (var file in Directory.GetFiles(extractPath, "*.vers").Where(item => item.EndsWith(".vers")))
            {
                File.Delete(file);
            }

            // version holds the raw Content-Disposition header saved by DownloadPackageAsync; for
            // 'attachment; filename="dummy.zip"' the empty marker becomes "dummy.zip.vers".
            ContentDisposition contentDisposition = new ContentDisposition(version);
            string filename = contentDisposition.FileName;
            Console.WriteLine(filename);
            File.Create(Path.Combine(extractPath, filename+ ".vers")).Dispose();

            // Windows 'blocks' all files downloaded from the internet..... cmon microsoft!
            foreach (var file in Directory.GetFiles(extractPath))
            {
                FileInfo fi1 = new FileInfo(file);
                Unblock(fi1);
            }

            // The zip is removed only after a successful extraction, leaving just its contents.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            return true;
        }

        /// <summary>
        /// Function that creates URIRequest and downloads .zip file that holds the dll actual version from balancer
        /// </summary>
        /// <param name="packagePath">arg1 with builds name for back from balancer the actual file </param>
        /// <param name="targetStream">file stream wher all downloaded data are storing from the balancer</param>
        /// <param name="progress">for reporting progress of downloading</param>
        /// <param name="cancellationToken">the variable that stops avery loop if it is canceld from task</param>
        /// <returns></returns>
        public async Task<bool> DownloadPackageAsync(string packagePath,
          Stream targetStream, IProgress<int> progress,
          CancellationToken cancellationToken, string nameOfrepositar)
        {
            // Only checked for being non-blank; the request URL is built from balancerUrl below.
            if (string.IsNullOrWhiteSpace(packagePath))
            {
                SimpleLog.Log("Is null or white space : " + packagePath, SimpleLog.Severity.Info, true, 0);
                throw new ArgumentException("packagePath");
            }
            if (targetStream == null || !targetStream.CanWrite)
            {
                SimpleLog.Log("Targe stream is null",SimpleLog.Severity.Info, true, 0);
                throw new ArgumentException("targetStream", "Cannot write to stream.");
            }
            using (var client = new HttpClient())
            {
                // The repository name is escaped into the arg1 query parameter.
                string url = string.Format(balancerUrl+ "/api/balancer/client/download?arg1={0}", Uri.EscapeDataString(nameOfrepositar));
                var response = await client.GetAsync(url, cancellationToken);

                // Any non-success status throws HttpRequestException, which propagates to the
                // caller.
                response.EnsureSuccessStatusCode();

                var totalLength = response.Content.Headers.ContentLength
                  .HasValue ? response.Content.Headers.ContentLength.Value
                  : -1L;
                // Progress is reported only when Content-Length is known, as a whole percentage:
                // 2048 of 8192 bytes gives 25.
                var canReportProgress = totalLength != -1 && progress != null;

                using (var stream = await response.Content.ReadAsStreamAsync())
                {
                    var totalRead = 0L;
                    var isMoreToRead = true;
                    var buffer = new byte[4096];

                    //extrating content disposition
                    var disposition = response.Content.Headers.ContentDisposition;
                    // The response must carry a Content-Disposition header, or this line throws;
                    // it is stored in the static field before the body is read.
                    version = disposition.ToString();

                    do
                    {
                        // Checked before every 4096-byte read.
                        cancellationToken.ThrowIfCancellationRequested();

                        var read = await stream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                        // A zero-byte read marks the end of the body.
                        if (read == 0)
                        {
                            isMoreToRead = false;
                        }
                        else
                        {
                            await targetStream.WriteAsync(buffer, 0, read);
                            totalRead += read;

                            if (canReportProgress)
                            {
                                progress.Report(Convert.ToInt32(totalRead * 1d / totalLength * 100d));
                            }
                        }
                    }
                    while (isMoreToRead);
                }
                return true;
            }
        }

    }

}
